/*
 * Builds a handheld slate out of scaled cube children parented to a camera, with a quad on its
 * front that shows a feed texture. Every build creates its own materials, flagged HideAndDontSave.
 * The cube mesh and the lit and unlit shaders are looked up once and cached in statics. The
 * returned model hands the caller the rig root, the screen and LED renderers, the antenna
 * crystal's transform and the build's materials, which the caller destroys along with the rig.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace StonewardsWardlink.World
{
    /// <summary>Handheld sub-slate — compact rig parented to a camera, showing a feed texture on its screen.</summary>
    public sealed class WardlinkSlateModel
    {
        public GameObject Root;
        public MeshRenderer ScreenRenderer;
        public MeshRenderer StatusLedRenderer;
        public Transform AntennaTip;
        public Material[] Materials;

        /// <summary>
        /// Shared by every Box call and every build; filled lazily by GetCube.
        /// </summary>
        private static Mesh _cubeMesh;
        private static Shader _litShader;
        private static Shader _unlitShader;

        /// <summary>
        /// Clears only the mesh cache. The two shader fields keep their values, so the next build
        /// reuses them and fetches a new cube mesh.
        /// </summary>
        public static void ResetCaches()
        {
            _cubeMesh = null;
        }

        private static Mesh GetCube()
        {
            if (_cubeMesh != null) return _cubeMesh;
            // A throwaway primitive is created only to borrow its shared cube mesh, then destroyed
            // at once; the mesh reference outlives the GameObject.
            var prim = GameObject.CreatePrimitive(PrimitiveType.Cube);
            _cubeMesh = prim.GetComponent<MeshFilter>().sharedMesh;
            Object.DestroyImmediate(prim);
            return _cubeMesh;
        }

        private static Material MakeMat(Color32 col, float emission = 0f, float metallic = 0.3f)
        {
            // Looked up once: URP Lit first, then Standard if that name is not found.
            if (_litShader == null)
                _litShader = Shader.Find("Universal Render Pipeline/Lit") ?? Shader.Find("Standard");
            var m = new Material(_litShader);
            // Unity does not unload HideAndDontSave objects on its own, so each material lives
            // until it is destroyed explicitly.
            m.hideFlags = HideFlags.HideAndDontSave;
            Color c = col;
            // Both the URP _BaseColor and the generic color are set, so the tint shows under
            // either shader.
            if (m.HasProperty("_BaseColor")) m.SetColor("_BaseColor", c);
            m.color = c;
            if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", metallic);
            if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", 0.35f);
            // Emission is enabled only above 0.01. The cyan parts use 2.6, giving an emission
            // colour of 2.6 times the base, an HDR value above 1.
            if (emission > 0.01f)
            {
                m.EnableKeyword("_EMISSION");
                if (m.HasProperty("_EmissionColor")) m.SetColor("_EmissionColor", c * emission);
            }
            return m;
        }

        public static Material MakeScreenMaterial(Texture rt)
        {
            // Three-step fallback: URP Unlit, then Unlit/Texture, then Sprites/Default.
            if (_unlitShader == null)
                _unlitShader = Shader.Find("Universal Render Pipeline/Unlit") ?? Shader.Find("Unlit/Texture") ?? Shader.Find("Sprites/Default");
            var m = new Material(_unlitShader);
            m.hideFlags = HideFlags.HideAndDontSave;
            m.color = Color.white;
            if (m.HasProperty("_BaseColor")) m.SetColor("_BaseColor", Color.white);
            // With a null texture the screen stays plain white.
            if (rt != null)
            {
                m.mainTexture = rt;
                if (m.HasProperty("_BaseMap")) m.SetTexture("_BaseMap", rt);
            }
            return m;
        }

        /// <summary>
        /// Each part is a child holding the unit cube mesh, so localScale is its size in rig space
        /// and localPosition its centre. Shadows are turned off both ways.
        /// </summary>
        private static GameObject Box(Transform parent, string name, Vector3 pos, Vector3 scale, Material mat)
        {
            var g = new GameObject(name);
            g.transform.SetParent(parent, false);
            g.transform.localPosition = pos;
            g.transform.localScale = scale;
            g.AddComponent<MeshFilter>().sharedMesh = GetCube();
            var mr = g.AddComponent<MeshRenderer>();
            mr.sharedMaterial = mat;
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;
            return g;
        }

        /// <summary>Builds the slate under the given camera with the feed texture on its screen quad.</summary>
        public static WardlinkSlateModel BuildHandheldRig(Transform parentCamera, Texture feedRt)
        {
            var chassisMat = MakeMat(new Color32(0x18, 0x1c, 0x22, 0xFF), 0f, 0.55f);
            var bezelMat = MakeMat(new Color32(0x2a, 0x30, 0x3a, 0xFF), 0f, 0.65f);
            var brassMat = MakeMat(new Color32(0xd0, 0xa2, 0x40, 0xFF), 0f, 0.8f);
            var cyanMat = MakeMat(new Color32(0x44, 0xe8, 0xff, 0xFF), 2.6f, 0.3f);
            var greenLed = MakeMat(new Color32(0x48, 0xff, 0x9e, 0xFF), 3.0f, 0.3f);
            var leatherMat = MakeMat(new Color32(0x56, 0x3a, 0x24, 0xFF), 0f, 0.15f);
            var trimMat = MakeMat(new Color32(0x3a, 0x40, 0x4c, 0xFF), 0f, 0.6f);

            var rig = new GameObject("Wardlink_SubSlateRig");
            rig.transform.SetParent(parentCamera, false);
            // Places the rig 0.45 below and 0.48 in front of the camera, tilted 8 degrees about X.
            rig.transform.localPosition = new Vector3(0f, -0.45f, 0.48f);
            rig.transform.localEulerAngles = new Vector3(8f, 0f, 0f);

            // Chassis and bezel frame.
            Box(rig.transform, "ChassisBack", new Vector3(0f, 0f, 0.012f), new Vector3(0.56f, 0.34f, 0.022f), chassisMat);
            Box(rig.transform, "BezelTop", new Vector3(0f, 0.162f, -0.002f), new Vector3(0.57f, 0.024f, 0.028f), bezelMat);
            Box(rig.transform, "BezelBottom", new Vector3(0f, -0.162f, -0.002f), new Vector3(0.57f, 0.028f, 0.028f), bezelMat);
            Box(rig.transform, "BezelLeft", new Vector3(-0.274f, 0f, -0.002f), new Vector3(0.026f, 0.35f, 0.028f), bezelMat);
            Box(rig.transform, "BezelRight", new Vector3(0.274f, 0f, -0.002f), new Vector3(0.026f, 0.35f, 0.028f), bezelMat);
            // side mirrors each part left (-1) and right (+1). The inner loop adds four brass
            // bumpers at the corners, x = ±0.276 and y = ±0.164.
            foreach (float side in new[] { -1f, 1f })
            {
                foreach (float vert in new[] { -1f, 1f })
                {
                    Box(rig.transform, "BrassBumper", new Vector3(side * 0.276f, vert * 0.164f, -0.003f), new Vector3(0.044f, 0.044f, 0.034f), brassMat);
                }

                Box(rig.transform, "SideGrip", new Vector3(side * 0.298f, -0.010f, 0.004f), new Vector3(0.024f, 0.22f, 0.032f), chassisMat);
                Box(rig.transform, "RuneTrace", new Vector3(side * 0.274f, 0f, -0.017f), new Vector3(0.004f, 0.22f, 0.004f), cyanMat);
                // Thumb, gauntlet and bracer pieces on each side.
                Box(rig.transform, "Thumb", new Vector3(side * 0.282f, -0.030f, -0.020f), new Vector3(0.036f, 0.075f, 0.028f), leatherMat);
                Box(rig.transform, "Gauntlet", new Vector3(side * 0.315f, -0.060f, 0.012f), new Vector3(0.065f, 0.11f, 0.075f), leatherMat);
                Box(rig.transform, "Bracer", new Vector3(side * 0.345f, -0.110f, -0.055f), new Vector3(0.082f, 0.095f, 0.11f), trimMat);
            }

            Box(rig.transform, "AntennaBase", new Vector3(0.22f, 0.184f, 0.004f), new Vector3(0.032f, 0.024f, 0.024f), brassMat);
            Box(rig.transform, "AntennaMast", new Vector3(0.22f, 0.235f, 0.004f), new Vector3(0.010f, 0.085f, 0.010f), bezelMat);
            var tip = Box(rig.transform, "AntennaCrystal", new Vector3(0.22f, 0.284f, 0.004f), new Vector3(0.018f, 0.022f, 0.018f), cyanMat);

            // Five keys along the bottom bezel at x = -0.11 + 0.042k: -0.110, -0.068, -0.026,
            // 0.016 and 0.058. Only the first is cyan.
            for (int k = 0; k < 5; k++)
            {
                float kx = -0.11f + k * 0.042f;
                Box(rig.transform, "BezelKey", new Vector3(kx, -0.162f, -0.017f), new Vector3(0.026f, 0.010f, 0.006f), k == 0 ? cyanMat : brassMat);
            }

            var led = Box(rig.transform, "StatusLed", new Vector3(0.210f, -0.162f, -0.017f), new Vector3(0.018f, 0.010f, 0.006f), greenLed);

            // The quad's collider is removed straight away, so the screen takes no part in physics
            // or raycasts.
            var screen = GameObject.CreatePrimitive(PrimitiveType.Quad);
            screen.name = "Wardlink_LiveFeedQuad";
            Object.DestroyImmediate(screen.GetComponent<Collider>());
            screen.transform.SetParent(rig.transform, false);
            // z = -0.016 puts the quad just in front of the chassis back, on the camera side. A
            // quad's visible face points along -Z, toward the camera.
            screen.transform.localPosition = new Vector3(0f, 0.002f, -0.016f);
            // 0.515 × 0.29 fits inside the bezel frame, whose inner edges sit near x = ±0.261 and
            // y = ±0.150.
            screen.transform.localScale = new Vector3(0.515f, 0.29f, 1f);
            var smr = screen.GetComponent<MeshRenderer>();
            smr.sharedMaterial = MakeScreenMaterial(feedRt);
            smr.shadowCastingMode = ShadowCastingMode.Off;
            smr.receiveShadows = false;

            // The antenna tip is the crystal part. The LED renderer is the one that uses the green
            // emissive material.
            return new WardlinkSlateModel
            {
                Root = rig,
                ScreenRenderer = smr,
                StatusLedRenderer = led.GetComponent<MeshRenderer>(),
                AntennaTip = tip.transform,
                Materials = new[] { chassisMat, bezelMat, brassMat, cyanMat, greenLed, leatherMat, trimMat, smr.sharedMaterial }
            };
        }
    }
}
