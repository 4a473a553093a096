/*
 * Helpers that build scene objects by hand: plain or RectTransform objects under a parent,
 * components on new panels, text, images, buttons, sprites and arrays. Every UI helper goes
 * through Panel, so each object it returns sits on a RectTransform.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

// What the Unity editor does when a scene or prefab is laid out: objects, components and references.
static class Ui
{
    public static GameObject Obj(string name, Transform parent = null, bool active = true)
    {
        var go = new GameObject(name);
        // false keeps local position, rotation and scale as set; a null parent leaves the object
        // at the scene root.
        go.transform.SetParent(parent, false);
        go.SetActive(active);
        return go;
    }

    public static GameObject Panel(string name, Transform parent, bool active = true)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        go.SetActive(active);
        return go;
    }

    public static T Add<T>(string name, Transform parent, bool active = true) where T : Component
    {
        return Panel(name, parent, active).AddComponent<T>();
    }

    public static Text Text(string name, Transform parent, string text = "")
    {
        var t = Add<Text>(name, parent);
        t.text = text;
        return t;
    }

    public static Image Image(string name, Transform parent, Sprite sprite = null)
    {
        var image = Add<Image>(name, parent);
        image.sprite = sprite;
        return image;
    }

    // A button with an Image and a child Text as its label; onClick wired as the scene wires it, with
    // the click sound of a plain button.
    public static Button Button(string name, Transform parent, string label, UnityAction onClick = null, bool active = true)
    {
        var go = Panel(name, parent, active);
        go.AddComponent<Image>();
        var button = go.AddComponent<Button>();
        Text(name + " Label", go.transform, label);
        // Only buttons given a listener get the click sound; Button<T> passes null, so typed
        // buttons have neither.
        if (onClick != null)
        {
            button.onClick.AddListener(onClick);
            go.AddComponent<PlaySoundOnButtonPress>().clipId = "click";
        }
        return button;
    }

    public static T Button<T>(string name, Transform parent, string label = "", bool active = true) where T : Component
    {
        return Button(name, parent, label, null, active).gameObject.AddComponent<T>();
    }

    public static Sprite Sprite(string name)
    {
        // Each call makes a new 1x1 texture; pivot Vector2.zero puts the pivot at the bottom-left
        // corner, and the name is all that differs between sprites.
        var sprite = UnityEngine.Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        sprite.name = name;
        return sprite;
    }

    public static T[] Array<T>(int count, Func<int, T> make)
    {
        // make runs in index order 0 to count - 1; a count of 0 returns an empty array, and a
        // negative count throws when the array is created.
        var items = new T[count];
        for (int i = 0; i < count; i++)
        {
            items[i] = make(i);
        }
        return items;
    }
}
