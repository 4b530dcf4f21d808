using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The boot scene, built in code as Unity would load it: the main camera, the UI root and the
/// scene objects the scripts find by their static instance.
/// </summary>
public static class Boot
{
    public static void Scene()
    {
        GameObject camera = Inactive("Main Camera", false);
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();

        GameObject canvas = UIRoot();
        CanvasScaler scaler = canvas.AddComponent<CanvasScaler>();
        scaler.referenceResolution = new Vector2(720, 1280);
        canvas.AddComponent<CanvasScalerSetter>().scaler = scaler;

        GameObject colors = Inactive("TBBlockColors", false);
        TBBlockColors blockColors = colors.AddComponent<TBBlockColors>();
        foreach (TBBlockColorName name in Enum.GetValues(typeof(TBBlockColorName)))
        {
            TBColorData data = new TBColorData();
            data.blockColorName = name;
            data.sprite = Resources.Load<Sprite>("Sprites/block_" + name.ToString().ToLower());
            blockColors.BlockColorData.Add(data);
        }

        GameObject controller = Inactive("TBGameController", false);
        controller.AddComponent<TBGameController>().uiRoot = canvas.transform;

        GameObject[] scene = {
            camera, canvas, colors,
            WithComponent<TBGameDataManager>("TBGameDataManager"),
            WithComponent<SoundManager>("SoundManager"),
            WithComponent<TBInputManager>("TBInputManager"),
            controller };
        foreach (GameObject go in scene)
        {
            go.SetActive(true);
        }
    }

    /// <summary>
    /// The ad SDK's sample screen instead of the game (the host's "sample" argument): the UI root
    /// and the sample's view, whose load and show buttons drive the reward video stand-in.
    /// </summary>
    public static void Sample()
    {
        GameObject canvas = UIRoot();
        canvas.SetActive(true);
        UnityEngine.Object.Instantiate(Resources.Load<SampleMobvista>("SampleMobvista"), canvas.transform);
    }

    internal static GameObject UIRoot()
    {
        GameObject canvas = Inactive("Canvas", true);
        RectTransform canvasRect = canvas.GetComponent<RectTransform>();
        canvasRect.sizeDelta = new Vector2(Screen.width, Screen.height);
        canvasRect.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
        return canvas;
    }

    static GameObject Inactive(string name, bool rect)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        if (rect)
        {
            go.AddComponent<RectTransform>();
        }
        return go;
    }

    static GameObject WithComponent<T>(string name) where T : Component
    {
        GameObject go = Inactive(name, false);
        go.AddComponent<T>();
        return go;
    }
}
