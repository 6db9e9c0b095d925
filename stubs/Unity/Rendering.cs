// Stands in for Unity's volume framework and the HD Render Pipeline parts the plugin touches: fog
// volumes, local volumetric fog, HD light and camera data and custom passes. Nothing is drawn;
// each keeps the values that are set.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public class VolumeParameter<T>
    {
        public T value;
        public bool overrideState;
        public VolumeParameter(T value, bool overrideState) { this.value = value; this.overrideState = overrideState; }
    }

    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            // OfType also returns a component whose type derives from T, while Unity's
            // VolumeProfile.TryGet matches only components of exactly type T.
            component = components.OfType<T>().FirstOrDefault();
            return component != null;
        }
    }

    public class Volume : Behaviour
    {
        public bool isGlobal;
        public VolumeProfile sharedProfile;
    }
}

namespace UnityEngine.Rendering.HighDefinition
{
    public class Fog : VolumeComponent
    {
        public VolumeParameter<bool> enabled = new(true, true);
        public VolumeParameter<float> meanFreePath = new(400f, true);
    }

    public struct LocalVolumetricFogArtistParameters
    {
        public float meanFreePath;
        public Color albedo;
    }

    public class LocalVolumetricFog : Behaviour
    {
        public LocalVolumetricFogArtistParameters parameters;
    }

    public enum LightUnit { Lumen, Candela, Lux, Nits, Ev100 }

    public class HDAdditionalLightData : Behaviour
    {
        public float intensity { get; private set; }
        public LightUnit lightUnit { get; private set; }
        public bool affectsVolumetric { get; set; } = true;
        public bool shadows { get; private set; } = true;
        public void EnableShadows(bool enabled) => shadows = enabled;
        public void SetIntensity(float intensity, LightUnit unit) { this.intensity = intensity; lightUnit = unit; }
    }

    public class HDAdditionalCameraData : Behaviour
    {
        public enum AntialiasingMode { None, FastApproximateAntialiasing, TemporalAntialiasing, SubpixelMorphologicalAntiAliasing }
        public AntialiasingMode antialiasing;
    }

    public class CustomPass
    {
        public string name;
        public bool enabled = true;
    }

    public class CustomPassVolume : Behaviour
    {
        public List<CustomPass> customPasses = new();
    }
}
