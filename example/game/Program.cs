// The start of the game: what the Unity player and the two scene files would do. Scene 0 is the
// expansion-file loader, scene 1 the main scene with the camera, the loading screen, the game
// shell and the frame-rate counter. Commands (design.md, "The start") come on standard input.
using System;
using StandIn;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        RegisterScenes();
        Device.LoadScene(0);
        Device.Run(Console.In, Console.Out);
    }

    public static void RegisterScenes()
    {
        Device.RegisterScene(0, "Loader", () =>
        {
            new GameObject("AndroidObbLoader").AddComponent<AndroidObbLoader>().NextScene = 1;
        });
        Device.RegisterScene(1, "Main", () =>
        {
            var camera = new GameObject("Main Camera");
            camera.tag = "MainCamera";
            camera.transform.position = new Vector3(0f, 137.5f, 0f);
            camera.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            camera.AddComponent<Camera>().fieldOfView = 30f;
            new GameObject("LoadingScreen");
            // scene values are in place before Awake, as Unity loads them
            var shell = new GameObject("MasterController");
            shell.SetActive(false);
            shell.AddComponent<MasterController>().FlurryApiKey = "example-flurry-key";
            shell.SetActive(true);
            var fps = new GameObject("FpsCounter");
            fps.AddComponent<GUIText>().pixelOffset = new Vector2(10f, 620f);
            fps.AddComponent<FpsCounter>();
        });
    }
}
