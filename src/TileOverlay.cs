/*
 * Draws the overlays above its owning tile: two stacked cubes whose split shows a fill fraction
 * for the overlay mode chosen in UIController, alert particle systems, a propagation arrow and a
 * bank popup. LateUpdate reads the tile each frame and rescales and tints the cubes. Alerts follow
 * a tick cycle: StartTileTick clears the four flags, FlashNegativeAlert and FlashAmbianceAlert set
 * them during the tick, and FinishTileTick turns each particle system's emission on or off to
 * match. owningTile must be set before Start, which places the children above the tile's mesh.
 */
using UnityEngine;
using System.Collections.Generic;

public class TileOverlay : MonoBehaviour {
    enum ParticleType
    {
        Idle,
        Unrest,
        Waste,
        Ambiance
    }

    /// <summary>
    /// Equality and hashing use the enum's integer value, so each particle type hashes to its own
    /// number.
    /// </summary>
    private struct ParticleTypeComparer : IEqualityComparer<ParticleType>
    {
        public bool Equals(ParticleType x, ParticleType y)
        {
            return x == y;
        }

        public int GetHashCode(ParticleType obj)
        {
            return (int)obj;
        }
    }

    [HideInInspector] public Tile owningTile;

    public GameObject overlayCanvas;

    public ParticleSystem idleAlertParticlesPrefab;
    public ParticleSystem unrestAlertParticlesPrefab;
    public ParticleSystem wasteAlertParticlesPrefab;
    public ParticleSystem ambianceAlertParticlesPrefab;
    /// <summary>
    /// GenerateParticles fills the three dictionaries together, so they share keys: a type is in
    /// all of them or in none.
    /// </summary>
    private Dictionary<ParticleType, ParticleSystem> particleSystems = new Dictionary<ParticleType, ParticleSystem>(new ParticleTypeComparer());
    private Dictionary<ParticleType, ParticleSystem.EmissionModule> particleEmissionModules = new Dictionary<ParticleType, ParticleSystem.EmissionModule>(new ParticleTypeComparer());
    private Dictionary<ParticleType, bool> particleEnabledStates = new Dictionary<ParticleType, bool>(new ParticleTypeComparer());

    public Transform alertIconsT;

    public TileOverlayBankablePopup bankablePopupPrefab;
    TileOverlayBankablePopup bankablePopup;

    public Transform propagationArrowPrefab;
    private Transform propagationArrow;

    private bool playIdleAlert;
    private bool playUnrestAlert;
    private bool playWasteAlert;
    private bool playAmbianceAlert;

    public Transform upperCube;
    private GameObject upperCubeGo;
    public Transform lowerCube;
    private GameObject lowerCubeGo;
    private Renderer lowerCubeR;
    private MaterialPropertyBlock propertyBlock;
	private Transform T;

    private bool overlayCubesActive = true;

    /// <summary>
    /// Holds one flag per ResourceType up to MAX; UpdateResourceDisplay sets them.
    /// </summary>
    bool[] toUpdate;
    Vector3 childPlacementPosition;

    void Awake()
    {
		T = transform;
        toUpdate = new bool[(int)ResourceType.MAX];
        upperCubeGo = upperCube.gameObject;
        lowerCubeGo = lowerCube.gameObject;
        lowerCubeR = lowerCube.GetComponent<Renderer>();
        // overlayCubesActive starts true, so this first hide really deactivates both cubes.
        HideOverlayCubes();
        propertyBlock = new MaterialPropertyBlock();
    }

    void Start () {
		childPlacementPosition = Vector3.zero;
		// Children sit 8 units above the top of the tile mesh. UpdatePropagationDirection also
		// uses this position, so an arrow created before Start runs would sit at the origin.
		childPlacementPosition.y = owningTile.tileMesh.bounds.size.y + 8;
		lowerCube.localPosition = childPlacementPosition;
		alertIconsT.localPosition = childPlacementPosition;
	}

    ParticleSystem GenerateParticles(ParticleType type)
    {
        ParticleSystem prefab;
        if(type == ParticleType.Ambiance)
        {
            prefab = ambianceAlertParticlesPrefab;
        }
        else if(type == ParticleType.Idle)
        {
            prefab = idleAlertParticlesPrefab;
        }
        else if (type == ParticleType.Unrest)
        {
            prefab = unrestAlertParticlesPrefab;
        }
        else
        {
            prefab = wasteAlertParticlesPrefab;
        }
        // Each system is created under the alert icons parent and recorded as not emitting, so the
        // next SetParticlesEmission call sees a state change.
        ParticleSystem result = Instantiate<ParticleSystem>(prefab, alertIconsT);
        particleSystems[type] = result;
        particleEmissionModules[type] = result.emission;
        particleEnabledStates[type] = false;
        return result;
    }



    public void UpdateResourceDisplay(ResourceType type)
    {
        toUpdate[(int)type] = true;
    }

    void LateUpdate()
    {
        var uic = UIController.Instance;
        var overlayColor = Color.clear;
        // Each mode either fills the cubes with a fraction from 0 to 1 and picks a tint, or hides
        // them. overlayColor stays clear when no mode sets one.
        if (uic.OverlayMode == UIController.TileOverlayMode.Off)
        {
            if (overlayCubesActive)
            {
                HideOverlayCubes();
            }
        }
        else if(uic.OverlayMode == UIController.TileOverlayMode.CurrentEfficiency)
        {
            if (owningTile.IsConverter)
            {
                var efficiency = owningTile.CurrentEfficiency.Average();
                overlayColor = uic.GetEfficiencyColor(efficiency);
                ShowOverlayCubes(efficiency);
            }
            else
            {
                if (overlayCubesActive)
                {
                    HideOverlayCubes();
                }
            }
        }
        else if(uic.OverlayMode == UIController.TileOverlayMode.Ambiance)
        {
			if(owningTile.HeldAmbiance > 0)
			{
				// Ambiance is scaled by 128 in both directions. A value of 64 fills half the
				// height and tints halfway toward the high color; -32 fills a quarter and tints
				// toward the low color; values past 128 are clamped to full.
				var amount = owningTile.HeldAmbiance / 128f;
				overlayColor = Color.Lerp(uic.ambianceBaseColor, uic.ambianceHighColor, amount);
                ShowOverlayCubes(amount);
			}
			else if(owningTile.HeldAmbiance < 0)
			{
				var amount = owningTile.HeldAmbiance / -128f;
				overlayColor = Color.Lerp(uic.ambianceBaseColor, uic.ambianceLowColor, amount);
                ShowOverlayCubes(amount);
			}
			else{
				if (overlayCubesActive)
				{
            		HideOverlayCubes();
				}
			}
			
        }
        else if (uic.OverlayMode == UIController.TileOverlayMode.Pollution)
        {
			overlayColor = uic.pollutionColor;
			if (owningTile.HeldPollution > 0)
			{
				// Pollution of 50 fills half the height; 100 or more fills all of it.
				ShowOverlayCubes(owningTile.HeldPollution / 100f);
			}
            else
            {
				if (overlayCubesActive)
				{
            		HideOverlayCubes();
				}
            }
        }
        else
        {
            var resourceType = uic.OverlayResourceType;

            var limit = owningTile.limit[resourceType];
            // A zero limit hides the cubes and returns before dividing by it, so no tint is
            // applied this frame.
            if (limit == 0)
            {
                if (overlayCubesActive)
                {
                    HideOverlayCubes();
                }
                return;
            }
            var held = owningTile.held[resourceType];



            ShowOverlayCubes(((float)held) / ((float)limit));
            overlayColor = GameManager.Instance.resourceColors[(int)resourceType];
        }

        // The tint goes through a MaterialPropertyBlock, so this renderer's color changes without
        // changing the shared material.
        if (overlayCubesActive)
        {
            overlayColor.a = 0.9f;
            propertyBlock.SetColor("_Color", overlayColor);
            lowerCubeR.SetPropertyBlock(propertyBlock);
        }
    }

    void SetParticlesEmission(ParticleType type, bool doEmit)
    {
        ParticleSystem particles;
        // A missing system is only created when emission is wanted. Turning off a type that was
        // never created does nothing.
        if (!particleSystems.TryGetValue(type, out particles))
        {
            if(doEmit)
            {
                particles = GenerateParticles(type);
            }
            else
            {
                return;
            }
        }

        var currentEmissionState = particleEnabledStates[type];
        if (currentEmissionState != doEmit)
        {
            if (doEmit)
            {
                // The object is activated when emission turns on but is not deactivated when it
                // turns off, so only emission stops.
                particles.gameObject.SetActive(true);
            }
           // The emission module is a handle to its particle system, so setting enabled on this
           // copy takes effect.
           var emissionModule = particleEmissionModules[type];
           emissionModule.enabled = doEmit;
           particleEnabledStates[type] = doEmit;
        }
    }


    void ShowOverlayCubes(float percentage)
    {
        // The two heights always add up to 48. For 0.25, the lower cube is 12 tall and the upper
        // cube, 36 tall, is placed 12 above the lower cube's local y.
        percentage = Mathf.Clamp01(percentage);
        if (!overlayCubesActive)
        {
            overlayCubesActive = true;
            lowerCubeGo.SetActive(true);
            upperCubeGo.SetActive(true);
        }
        var scale = Vector3.zero;
        var position = Vector3.zero;
        scale.x = scale.z = 8;
        scale.y = position.y = percentage*48;

        lowerCube.localScale = scale;

        position.y += lowerCube.localPosition.y;

        scale.y = (1-percentage)*48;
        upperCube.localScale = scale;
        upperCube.localPosition = position;
    }

    void HideOverlayCubes()
    {
        if (overlayCubesActive)
        {
            overlayCubesActive = false;
            lowerCubeGo.SetActive(false);
            upperCubeGo.SetActive(false);
        }
    }

    /// <summary>
    /// Call this before the Flash calls of a tick and FinishTileTick after them. Flags left set
    /// would keep alerts running.
    /// </summary>
    public void StartTileTick()
    {
        playIdleAlert = false;
        playUnrestAlert = false;
        playWasteAlert = false;
        playAmbianceAlert = false;
    }

    public void FinishTileTick()
    {
        SetParticlesEmission(ParticleType.Idle, playIdleAlert);
        SetParticlesEmission(ParticleType.Unrest, playUnrestAlert);
        SetParticlesEmission(ParticleType.Waste, playWasteAlert);
        SetParticlesEmission(ParticleType.Ambiance, playAmbianceAlert);
    }

    public void UpdatePropagationDirection()
    {
        // The arrow is created on the first call and reused after that.
        if (!propagationArrow)
        {
            propagationArrow = Instantiate<Transform>(propagationArrowPrefab, T);
            propagationArrow.localPosition = childPlacementPosition;
        }
        var dir = owningTile.propagationDirection;
        if(dir == Direction.None)
        {
            propagationArrow.gameObject.SetActive(false);
        }
        else
        {
            propagationArrow.gameObject.SetActive(true);
            var euler = Vector3.zero;
            // West turns the arrow 90 degrees about y, North 180 and East -90; any other direction
            // keeps 0.
            if(dir == Direction.West)
            {
                euler.y = 90;
            }
            else if(dir == Direction.North)
            {
                euler.y = 180;
            }
            else if (dir == Direction.East)
            {
                euler.y = -90;
            }
            propagationArrow.localEulerAngles = euler;
        }
    }

    public void FlashBankAlert(ResourceType bankType, int bankAmount, Color color, Sprite sprite)
    {
        // The popup is created on first use and reused for later flashes.
        if (!bankablePopup)
        {
            bankablePopup = Instantiate<TileOverlayBankablePopup>(bankablePopupPrefab, alertIconsT);
        }
        bankablePopup.Popup(color, sprite, 0.5f, 1f);

    }
	
	public void FlashNegativeAlert(ResourceType gen_type)
	{
        // ResourceType.MAX stands for the idle alert here. Types other than MAX, Unrest and Waste
        // set no flag.
        if (gen_type == ResourceType.MAX)
        {
            playIdleAlert = true;
        }
        else if (gen_type == ResourceType.Unrest)
        {
            playUnrestAlert = true;
        }
        else if (gen_type == ResourceType.Waste)
        {
            playWasteAlert = true;
        }
	}
	
	public void FlashAmbianceAlert()
	{
        playAmbianceAlert = true;
	}
   

}
