// Stand-in for the Unity engine's camera, textures, materials, renderers, animation, audio, GUI,
// canvas, scriptable objects and JsonUtility. Nothing is drawn or heard: they hold values, and the
// audio source logs what it plays.
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine
{
    /// <summary>Orthographic, looking straight down the y axis: screen x and y map to world x and z.</summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public RenderTexture targetTexture;

        /// <summary>
        /// Found by the object name Main Camera in this stub, unlike Unity, which returns the first
        /// enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => GameObject.Find("Main Camera")?.GetComponent<Camera>();

        float Scale => orthographicSize * 2f / Screen.height;

        /// <summary>
        /// Unlike Unity, rotation and projection mode are ignored here: the camera always acts
        /// orthographic and looks straight down, so every ray points along -y.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            var p = transform.position;
            var origin = new Vector3(p.x + (position.x - Screen.width / 2f) * Scale, p.y, p.z + (position.y - Screen.height / 2f) * Scale);
            return new Ray(origin, new Vector3(0f, -1f, 0f));
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var p = transform.position;
            return new Vector3(Screen.width / 2f + (position.x - p.x) / Scale, Screen.height / 2f + (position.z - p.z) / Scale, p.y - position.y);
        }

        public void Render()
        {
        }
    }

    public enum TextureFormat
    {
        ARGB32,
        RGB24,
    }

    public class Texture : Object
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat format = TextureFormat.ARGB32, bool mipChain = true)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Pixel writes and screen reads do nothing in this stub, unlike Unity, so EncodeToPNG
        /// gives a blank image whatever was drawn.
        /// </summary>
        public void SetPixel(int x, int y, Color color)
        {
        }

        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        public void Apply()
        {
        }

        /// <summary>A valid PNG of this size, blank: nothing is rendered here.</summary>
        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
            {
                var row = new byte[1 + width * 3];
                for (var y = 0; y < height; y++) z.Write(row, 0, row.Length);
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var head = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(head, width);
            BinaryPrimitives.WriteInt32BigEndian(head.AsSpan(4), height);
            head[8] = 8;
            head[9] = 2;
            Chunk(png, "IHDR", head);
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var buf = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(buf, data.Length);
            s.Write(buf, 0, 4);
            var body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            s.Write(body, 0, body.Length);
            uint crc = 0xffffffff;
            foreach (var b in body)
            {
                crc ^= b;
                for (var k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xedb88320u & (uint)-(int)(crc & 1));
            }
            BinaryPrimitives.WriteUInt32BigEndian(buf, ~crc);
            s.Write(buf, 0, 4);
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        public bool enableRandomWrite;

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Frees the texture's memory; nothing is held here.</summary>
        public void Release()
        {
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public Texture mainTexture;

        public Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            mainTexture = source.mainTexture;
        }

        public void EnableKeyword(string keyword)
        {
        }

        /// <summary>
        /// Ignored in this stub, unlike Unity, which sets the named shader property.
        /// </summary>
        public void SetColor(string propertyName, Color value)
        {
        }
    }

    public class Renderer : Component
    {
        Material _Material;
        bool _Own;

        public Material sharedMaterial
        {
            get => _Material;
            set
            {
                _Material = value;
                _Own = false;
            }
        }

        /// <summary>This renderer's own copy of its material, made on first use.</summary>
        public Material material
        {
            get
            {
                if (!_Own && _Material != null) _Material = new Material(_Material);
                _Own = true;
                return _Material;
            }
            set => sharedMaterial = value;
        }

        internal override void OnCopied() => _Own = false;
    }

    public class Animation : Behaviour
    {
        public bool isPlaying;

        public bool Play()
        {
            isPlaying = true;
            return true;
        }
    }

    public class AudioClip : Object
    {
    }

    /// <summary>Keeps clip, volume and loop, and logs what it plays.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public bool isPlaying;

        public void Play()
        {
            isPlaying = true;
            Debug.Log("Audio: play " + clip?.name + (loop ? " (loop)" : string.Empty));
        }

        public void Stop()
        {
            if (isPlaying) Debug.Log("Audio: stop " + clip?.name);
            isPlaying = false;
        }

        public void PlayOneShot(AudioClip shot) => Debug.Log("Audio: play " + shot?.name);
    }

    public static class GUI
    {
        public static Color color = Color.white;

        public static void DrawTexture(Rect position, Texture image)
        {
        }
    }

    public class Canvas : Behaviour
    {
    }

    public class ScriptableObject : Object
    {
    }

    public class PropertyAttribute : Attribute
    {
    }

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    /// <summary>Over System.Text.Json, with public fields included; enums by name or number.</summary>
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true, Converters = { new JsonStringEnumConverter() } };

        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, Options);

        /// <summary>
        /// Unity's JsonUtility writes enums as numbers, but this stub writes them as names.
        /// </summary>
        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), Options);
    }
}
