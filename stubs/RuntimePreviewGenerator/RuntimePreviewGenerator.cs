// Stand-in for the runtime preview generator package: makes a blank texture of the asked size for a model, showing the model's clone to the callback first.
using System;
using UnityEngine;

public static class RuntimePreviewGenerator
{
    public static Color BackgroundColor { get; set; }

    public static Vector3 PreviewDirection { get; set; }

    public static bool OrthographicMode { get; set; }

    public static float Padding { get; set; }

    public static Texture2D GenerateModelPreview(Transform model, int width, int height, bool shouldCloneModel, Action<Transform, Camera> onModelReady)
    {
        Camera camera = new GameObject("PreviewCamera").AddComponent<Camera>();
        Transform target = shouldCloneModel ? UnityEngine.Object.Instantiate(model.gameObject).transform : model;
        onModelReady?.Invoke(target, camera);
        if (shouldCloneModel)
        {
            UnityEngine.Object.Destroy(target.gameObject);
        }
        UnityEngine.Object.Destroy(camera.gameObject);
        return new Texture2D(width, height);
    }
}
