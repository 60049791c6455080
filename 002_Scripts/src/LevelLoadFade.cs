/*
 * Covers the screen with a GUITexture overlay, fades it in, runs a caller action while the screen
 * is hidden, fades it out, then calls a finish action. The overlay object and texture are marked
 * DontDestroyOnLoad, so the sequence survives a scene load inside the action. The colour overload
 * builds a 1x1 texture and has it destroyed when the fade ends.
 */
using System;
using System.Collections;
using Assets.Scripts;
using UnityEngine;

public class LevelLoadFade : MonoBehaviour
{
    private const float TIME_BETWEEN_FRAMES = 1f / 30f;

    public static void FadeAndLoadLevel(float fadeLengthIn, float fadeLengthOut, Action doSomething, Action onFinished, Color color)
    {
        var tex2d = new Texture2D(1,1);
        tex2d.SetPixel(0,0,color);
        tex2d.Apply();
        FadeAndLoadLevel(tex2d, fadeLengthIn, fadeLengthOut, doSomething, onFinished, true);
    }
    public static void FadeAndLoadLevel(Texture2D texture, float fadeLengthIn, float fadeLengthOut, Action doSomething, Action onFinished, bool destroyTexture = false)
    {
        var go = new GameObject("Fade");
        var comp = go.AddComponent<LevelLoadFade>();
        go.AddComponent<GUITexture>();
        // Centres the overlay in viewport space; the large z draws it above other GUI elements.
        go.transform.position = new Vector3(0.5f, 0.5f, 1000);
        go.guiTexture.texture = texture;
        DontDestroyOnLoad(texture);
        comp.DoFade(fadeLengthIn, fadeLengthOut, destroyTexture, doSomething, onFinished);
    }

    private void DoFade(float fadeLengthIn, float fadeLengthOut, bool destroyTexture, Action doSomething, Action onFinished)
    {
        StartCoroutine(DoFadeInternal(fadeLengthIn, fadeLengthOut, destroyTexture, doSomething, onFinished));
    }

    private IEnumerator DoFadeInternal(float fadeLengthIn, float fadeLengthOut, bool destroyTexture, Action doSomething, Action onFinished)
    {
        DontDestroyOnLoad(gameObject);

        guiTexture.SetAlpha(0);
        // Short pauses of one thirtieth of a second come before and after each stage.
        yield return new WaitForSeconds(TIME_BETWEEN_FRAMES);
        yield return new WaitForSeconds(TIME_BETWEEN_FRAMES);
        float time = 0;
        // Alpha rises from 0 to 1 as time reaches fadeLengthIn. A zero length skips the loop and
        // sets full alpha at once.
        while (time < fadeLengthIn)
        {
            time += Time.deltaTime;
            guiTexture.SetAlpha(Mathf.InverseLerp(0, fadeLengthIn, time));
            yield return null;
        }
        guiTexture.SetAlpha(1);
        yield return new WaitForSeconds(TIME_BETWEEN_FRAMES);
        // Runs while the screen is fully covered. This action and onFinished must be non-null,
        // since both are invoked directly.
        doSomething();
        yield return new WaitForSeconds(TIME_BETWEEN_FRAMES);
        yield return new WaitForSeconds(TIME_BETWEEN_FRAMES);
        time = 0;
        while (time < fadeLengthOut)
        {
            time += Time.deltaTime;
            // With the arguments reversed, InverseLerp falls from 1 to 0 over fadeLengthOut.
            guiTexture.SetAlpha(Mathf.InverseLerp(fadeLengthOut, 0, time));
            yield return null;
        }
        guiTexture.SetAlpha(0);
        yield return new WaitForSeconds(TIME_BETWEEN_FRAMES);
        Destroy(gameObject);
        if (destroyTexture)
        {
            // Destroy is deferred to the end of the frame, so guiTexture is still reachable here
            // after the object is queued for destruction.
            Destroy(guiTexture.texture);
        }
        onFinished();
    }
}
