/*
 * Each frame the game is running, this casts a ray from the mouse through the main camera and
 * finds the board tile under the cursor. It checks whether the tile picked in the shop can be
 * bought and placed there, shows a transmit-radius cube, and handles clicks and hotkeys on that
 * tile. At the end of the frame it chooses between the buy panel and the mini info panel. It also
 * holds the player's resource counts, which are filled from the current level in Start, so Awake
 * has to set Instance before any other script reads it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class Player : MonoBehaviour {

	/// <summary>
	/// Assigned in Awake; UIController reads the score and resource counts through this handle.
	/// </summary>
	public static Player Instance = null;

	public GameObject transmitRadiusCube;
	private Transform transmitRadiusCubeT;

	[HideInInspector]
	public Tile tileToReplace;
	public ResourceDictionary resources = new ResourceDictionary ();

	void Awake () {
		Instance = this;
		transmitRadiusCubeT = transmitRadiusCube.transform;
		// Kept hidden until Update finds a hovered tile whose selected shop item has a transmit
		// radius.
		transmitRadiusCube.SetActive (false);
	}

	void Start () {
		EnumeratedResourcesArray startResources = LevelManager.Instance.GetCurrentLevel().startingResources;
		// Copies the level's starting amount for every ResourceType value below MAX, using slot i
		// of the level array for enum value i; MAX itself gets no entry.
		for (int i = 0; i < (int)ResourceType.MAX; i++) {
			resources [(ResourceType)i] = startResources [i];
		}
	}

	public bool IsHolding() {
		// True only after a tile has been clicked and that tile's modelName is non-empty.
		if (tileToReplace != null && tileToReplace.modelName != string.Empty)
			return true;
		return false;
	}

	void Update () {

		// While paused (quit screen or game over) no input is read and the panels stay as they
		// were.
		if (Time.timeScale == 0f) return;

		UIController ui = UIController.Instance;
		GameManager gm = GameManager.Instance;
		GameInput input = GameInput.Instance;
		// Input states must be refreshed before rmb, DoHideUI and the key states below are read.
		input.UpdateInput ();

		bool inScreen = false;
		bool valid = true;
		string toBuyString = string.Empty;

		Tile tile = null;
		Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);

		// Hidden every frame and shown again below only while a tile with a radius is hovered.
		transmitRadiusCube.SetActive (false);

		// World interaction is skipped while a GUI window is active or the pointer is over a UI
		// element.
		if (!input.GuiActive && !EventSystem.current.IsPointerOverGameObject ()) {

			// A right-button release at the exact screen position of the press (a click, not a
			// drag) closes the open shop category.
			if (input.rmb == GameInputState.up && !input.DoHideUI && Input.mousePosition == input.rmbDownPosition && TileShopUI.Instance.IsCategorySelected) {
				TileShopUI.Instance.Close ();
			}

			inScreen = true;
			RaycastHit hit;
			if (Physics.Raycast (ray.origin, ray.direction * 100000, out hit)) {

				Debug.DrawRay (ray.origin, ray.direction * 100000, Color.white);

				GameObject parentTile = hit.collider.gameObject;
				if (parentTile.transform.CompareTag ("Tile Parent")) {

					tile = parentTile.GetComponent<Tile> ();

					//To-buy code
					TileLoader tileInfo = TileShopUI.Instance.CurrentTile;
					bool canBuildHere = true;
					bool canAffordBuild = true;

					// The checks run in order (cost, tile count limit, adjacency), and the first
					// failure sets the message and valid; if all pass, the message offers to buy.
					if (tileInfo != null) {
						string cantAffordReason = gm.CanAffordTileString (tileInfo);
						if (cantAffordReason != null) {
							valid = false;
							canAffordBuild = false;
							toBuyString = cantAffordReason;
						} else if (!gm.BelowMaxForTile (tileInfo)) {
							valid = false;
							toBuyString = "Too many of this tile exist!";
						} else if (!gm.CanBuildTile (tileInfo, tile)) {
							valid = false;
							canBuildHere = false;
							toBuyString = "You can only place this next to a human-made structure.";
						} else {
							toBuyString = "Buy " + tileInfo.tileName;
						}

						//Draw the radius of Wifi
						if (tileInfo.transmitRadius > 0 && tile != null) {
							transmitRadiusCube.SetActive (true);
							transmitRadiusCubeT.position = tile.transform.position;
							// A radius of r covers the centre tile plus r tiles on each side. For
							// example, r = 2 gives 5 × BOARD_SPACING across x and z.
							float newRadius = (GameManager.BOARD_SPACING * (2 * tileInfo.transmitRadius + 1));
							Vector3 scale = transmitRadiusCubeT.localScale;
							scale.x = scale.z = newRadius;
							scale.y = 2f;
							transmitRadiusCubeT.localScale = scale;
						}
					}

					if (!input.DoHideUI) {
						ui.TemporaryHighlight (tile); // Send to UI controller to show
					}

					if (Input.GetMouseButtonDown (0) && !input.DoHideUI) {

						// The clicked tile is remembered whether or not a shop tile is selected.
						Instance.tileToReplace = tile;

						if (tileInfo != null) {
							// The sound and tutorial steps run only when both the placement check
							// and the replacement succeed.
							if (gm.CanPlaceTile (tileInfo, tile)) {
								if (gm.TryReplaceTile (tileInfo, tile)) {
									AudioManager.PlayEffectClip ("place_tile");
                                    if (tileInfo.tileName == "Encampment")
                                    {
                                        TutorialsManager.Instance.UnlockTutorial("place_logging_site");
                                    }
                                    else if (tileInfo.tileName == "Logging Site")
                                    {
                                        TutorialsManager.Instance.IncrementLoggingSitesPlaced();
                                    }
								}
							} else {
								// Only the adjacency and cost failures unlock a tutorial, and
								// adjacency is tested first. For cost, the first resource that
								// exceeds the player's stock wins, checked in the order wood,
								// plastics, metals, stone, machinery.
								if (!canBuildHere) {
									TutorialsManager.Instance.UnlockTutorial("place_adjacent");
								} else if (!canAffordBuild) {
									if (tileInfo.costAmounts[(int)ResourceType.Wood] > resources[ResourceType.Wood]) {
										TutorialsManager.Instance.UnlockTutorial("more_wood");
									} else if (tileInfo.costAmounts[(int)ResourceType.Plastics] > resources[ResourceType.Plastics]) {
										TutorialsManager.Instance.UnlockTutorial("more_plastic");
									} else if (tileInfo.costAmounts[(int)ResourceType.Metals] > resources[ResourceType.Metals]) {
										TutorialsManager.Instance.UnlockTutorial("more_metals");
									} else if (tileInfo.costAmounts[(int)ResourceType.Stone] > resources[ResourceType.Stone]) {
										TutorialsManager.Instance.UnlockTutorial("more_stone");
									} else if (tileInfo.costAmounts[(int)ResourceType.Machinery] > resources[ResourceType.Machinery]) {
										TutorialsManager.Instance.UnlockTutorial("more_machinery");
									}
								}
							}
						} else {
							// With nothing selected in the shop, a click opens the info screen for
							// the clicked tile.
							TileInfoScreen.Instance.Show(tile);
						}

					} else if (input.cyclePropogationDirection == GameInputState.up && !input.DoHideUI) {

						tile.CyclePropogationDirection();

					} else if (input.keyCopyTile == GameInputState.up && !input.DoHideUI && !string.IsNullOrEmpty(tile.shopCategory)) {

						// Only tiles with a shop category can be copied; this opens the shop at
						// that category and tile.
						TileShopUI.Instance.OpenToTile (tile.shopCategory, tile.tileName);

					}

				}
			}
		}



		// inScreen is true even when the ray hits nothing, so the buy panel can show with an empty
		// message and valid still true.
		if (inScreen && TileShopUI.Instance.IsTileSelected) {
			//Hovering over a tile and will place it.
			ui.infoPanelMini.Hide ();
			ui.toBuyPanel.Show();
			ui.toBuyPanel.UpdatePosition( Input.mousePosition.x, Input.mousePosition.y, toBuyString, valid);
		} else {
			//Hovering over a tile and will NOT place it.
			UIController.Instance.toBuyPanel.Hide();
			// Unity's bool conversion treats a null or destroyed tile as false.
			if(tile)
				ui.infoPanelMini.Show( Input.mousePosition.x, Input.mousePosition.y, tile);
			else
				ui.infoPanelMini.Hide();
		}


	}


}
