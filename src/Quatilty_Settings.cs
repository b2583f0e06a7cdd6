/*
 * Loads graphics and audio preferences from ObscuredPrefs on Awake and applies them. The quality
 * index picks a VolumeProfile for this object's Volume, resolution becomes the URP render scale,
 * antialias switches FXAA on the main camera, and masterVolume sets AudioListener.volume.
 * SetSettings and SetMasterVolume are public, so the fields can be changed and the methods called
 * again; only SetMasterVolume writes back to prefs.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using CodeStage.AntiCheat.ObscuredTypes;
using Dreamteck.Splines;

public class Quatilty_Settings : MonoBehaviour
{
    Volume volume;
    public VolumeProfile[] profiles;
    public UniversalRenderPipelineAsset asset;
    public int quality_index;
    public float resolution;
    public bool antialias;
    public float masterVolume;

    void Awake()
    {
        // An unset key reads as 0, so defaults are written once (profile index 3, which needs at
        // least four profiles, full scale and FXAA), and the flag keeps later launches on their
        // stored values.
        if (ObscuredPrefs.GetInt("NewQualitySettings") == 0)
        {
            ObscuredPrefs.SetInt("QualitySettings", 3);
            ObscuredPrefs.SetFloat("Resolution", 1.0f);
            ObscuredPrefs.SetInt("Antialias", 1);
            ObscuredPrefs.SetInt("NewQualitySettings", 1);
        }
        volume = GetComponent<Volume>();


        // The render scale lives on the active pipeline asset, so this cast needs URP to be the
        // configured pipeline.
        asset = GraphicsSettings.renderPipelineAsset as UniversalRenderPipelineAsset;

        quality_index = ObscuredPrefs.GetInt("QualitySettings");
        resolution = ObscuredPrefs.GetFloat("Resolution");
        antialias = ObscuredPrefs.GetInt("Antialias") == 1;
        // MasterVolume's first-run default is written by Launch_Loading before this is created.
        masterVolume = ObscuredPrefs.GetFloat("MasterVolume");
        
        SetSettings();
        SetMasterVolume();
    }

    public void SetMasterVolume()
    {
        ObscuredPrefs.SetFloat("MasterVolume", masterVolume);
        AudioListener.volume = masterVolume;
    }

    public void SetSettings()
    {

        // Keeps the render scale between half and full, e.g. 0.3 becomes 0.5; the clamped value
        // stays in the field but is not saved.
        resolution = Mathf.Clamp(resolution, 0.5f, 1.0f);

        volume.profile = profiles[quality_index];
        // Camera.main must find a camera tagged MainCamera when this runs.
        UniversalAdditionalCameraData data = Camera.main.GetComponent<Camera>().GetUniversalAdditionalCameraData();
        if (antialias)
        {
            data.antialiasing = AntialiasingMode.FastApproximateAntialiasing;
        }
        else
        {
            data.antialiasing = AntialiasingMode.None;
        }
        asset.renderScale = resolution;
    }
}
