using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace ShadowTheHedgehog.Modules
{
    // Shadow's own art shipped inside this assembly as embedded resources (icons, textures, mesh and animation data).
    // It initializes itself on first use; anything not shipped stays null and callers fall back.
    public static class ShadowModel
    {
        public static Mesh mesh;
        public static Mesh teriosMesh;
        public static Mesh mephMesh;
        public static Texture2D mephTexture;
        public static Texture2D mephSuperTexture;
        public static Texture2D falseSonTexture;
        public static Texture2D falseSonSuperTexture;
        public static Texture2D solusTexture;
        public static Texture2D solusSuperTexture;

        private static readonly Dictionary<string, Sprite> icons = new Dictionary<string, Sprite>();

        static ShadowModel()
        {
            // The body mesh is the bundle's character mesh: the renderer built from it and every skin's
            // mesh replacement share this one instance. The reskin meshes and textures are not shipped.
            mesh = Assets.mainAssetBundle ? Assets.mainAssetBundle.LoadAsset<Mesh>("SonicMesh") : null;
            if (!mesh) mesh = new Mesh { name = "SonicMesh" };
            mephTexture = LoadTexture("texShadowMephiles.png");
            mephSuperTexture = LoadTexture("texShadowMephilesSuper.png");
            falseSonTexture = LoadTexture("texShadowTerios.png");
            falseSonSuperTexture = LoadTexture("texShadowTeriosSuper.png");
            solusTexture = LoadTexture("texShadowSolus.png");
            solusSuperTexture = LoadTexture("texShadowSolusSuper.png");
        }

        // Opens an embedded resource of this assembly; throws when it is not shipped.
        public static Stream Resource(string name)
        {
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name);
            if (stream == null) throw new FileNotFoundException("embedded resource not found: " + name, name);
            return stream;
        }

        // Null when the file is not shipped or cannot be loaded.
        public static Texture2D LoadTexture(string fileWithExtension)
        {
            try
            {
                byte[] data;
                using (Stream stream = Resource(fileWithExtension))
                using (MemoryStream memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    data = memory.ToArray();
                }
                Texture2D texture = new Texture2D(2, 2);
                if (!texture.LoadImage(data)) return null;
                texture.name = Path.GetFileNameWithoutExtension(fileWithExtension);
                return texture;
            }
            catch (FileNotFoundException)
            {
                return null;
            }
        }

        // The sprite of "<name>.png", or null when that icon is not shipped.
        public static Sprite Icon(string name)
        {
            if (icons.TryGetValue(name, out Sprite cached)) return cached;
            Texture2D texture = LoadTexture(name + ".png");
            Sprite sprite = texture ? Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f)) : null;
            if (sprite) sprite.name = name;
            icons[name] = sprite;
            return sprite;
        }
    }
}
