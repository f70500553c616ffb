/*
 * Builds a per-room lighting texture, one pixel per tile, from registered light sources and wall
 * blocks. Registration calls and LightSource setters only set a dirty flag. On the next Tick,
 * Compute rebuilds the wall grid and each active source's falloff map, casting a line to every
 * tile within reach. Each Tick, Draw sums colour times intensity times falloff for every source,
 * and Commit uploads the result. Setup must run before anything else. Room transitions drive
 * Activate, Tick and Deactivate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Core;
using Core.ConstantTypes.Lightings;
using Core.Utility;
using World.Interfaces;

public class LightMap : MonoBehaviour, IUpdatable, IRoomObjectTransitions
{
    /// <summary>
    /// A struct, but intensityMap is an array reference. Copies taken from the list still clear and
    /// write the same per-light buffer, which is why ClearIntensityMap and ComputeSource work on
    /// list elements.
    /// </summary>
    private struct Source
    {
        public LightSource Light;
        public float[] intensityMap;

        public Source(LightSource light, int width, int height)
        {
            this.Light = light;
            this.intensityMap = new float[width * height];
        }

        public void ClearIntensityMap()
        {
            for (int i = 0; i < this.intensityMap.Length; i++)
            {
                this.intensityMap[i] = 0f;
            }
        }
    }

    /// <summary>
    /// Tiles that block light, indexed through Convert like every other grid here.
    /// </summary>
    private bool[] collisionMap;
    private Color[] colorMap;
    private int width;
    private int height;
    [SerializeField]
    private Texture2D texture;
    private List<Source> sources;
    private List<Transform> blocks;
    /// <summary>
    /// Dirty flag. When set, the next Tick runs the costly Compute. Without it, Tick only redraws
    /// from cached falloff maps.
    /// </summary>
    private bool updateLightMap;
    private int lightingIndex;

    #region IUpdatable

    public int UpdateOrder { get { return Constants.UpdateOrder.LightMap; } }
    public int StartOrder { get { return Constants.StartupOrder.LightMap; } }

    #endregion
    #region IRoomObject

    public int LightingIndex { get { return this.lightingIndex; } }

    #endregion

    public LightSettings Settings { get { return Constants.Lightings.GetLighting(this.lightingIndex); } }

    public Color GetColorAt(Point tile)
    {
        // The tile is not bounds-checked; it must lie inside the room.
        return this.colorMap[this.Convert(tile.X, tile.Y)];
    }

    public void LightChanged()
    {
        this.updateLightMap = true;
    }

    #region Object management

    public void Activate()
    {
        // Clear and Commit upload a black texture straight away. The flag makes the first Tick
        // build the full lighting.
        this.updateLightMap = true;
        Services.PostProcessCamera.Overlay.SetLighting(lightingIndex);
        this.Clear();
        this.Commit();
        UpdateManager.Add(this);
    }
    public void Deactivate()
    {
        UpdateManager.Remove(this);
    }

    public void Initialize() {}
    public void Cleanup() {}

    public void Setup(int width, int height, int lightingIndex)
    {
        // Set transform.
        Vector3 pos = this.gameObject.transform.localPosition;
        // Centres the object on the room's tile grid, with rows running downward in negative y.
        // The x and z scale grow by a tenth of the tile counts.
        pos.x = width / 2f;
        pos.y = -height / 2f;
        this.gameObject.transform.localPosition = pos;
        this.gameObject.transform.localRotation = Quaternion.Euler(-90, 0, 0);

        Vector3 scale = this.gameObject.transform.localScale;
        scale.x *= width * 0.1f;
        scale.z *= height * 0.1f;
        this.gameObject.transform.localScale = scale;

        // Create texture.
        this.width = width;
        this.height = height;
        this.lightingIndex = lightingIndex;
        this.blocks = new List<Transform>();
        this.sources = new List<Source>();
        this.colorMap = new Color[width * height];
        this.collisionMap = new bool[width * height];
        this.texture = new Texture2D(width, height, TextureFormat.ARGB32, false);
        this.texture.filterMode = FilterMode.Trilinear;
        this.texture.wrapMode = TextureWrapMode.Clamp;
        this.renderer.material.mainTexture = this.texture;
    }
    public void Destroy()
    {
        Destroy(this.texture);
        Destroy(this.renderer.material);
        this.blocks.Clear();
        this.sources.Clear();
        // Nulling colorMap makes Tick return early after destruction.
        this.colorMap = null;
        this.collisionMap = null;
        this.texture = null;
    }
    public void Register(LightSource source)
    {
        this.sources.Add(new Source(source, this.width, this.height));
        this.updateLightMap = true;
    }
    public void Register(Transform block)
    {
        this.blocks.Add(block);
        this.updateLightMap = true;
    }
    public void Unregister(LightSource source)
    {
        // Removes only the first entry holding this light.
        for (int i = 0; i < this.sources.Count; i++)
        {
            if (this.sources[i].Light == source)
            {
                this.sources.RemoveAt(i);
                break;
            }
        }
        this.updateLightMap = true;
    }
    public void Unregister(Transform block)
    {
        this.blocks.Remove(block);
        this.updateLightMap = true;
    }

    #endregion
    #region Frame

    public void Tick()
    {
        if (this.colorMap == null)
            return;

        if (this.updateLightMap)
        {
            Compute();
            this.updateLightMap = false;
        }
        Draw();
        Commit();
    }
    public void LateTick()
    {

    }

    #endregion
    #region Tools

    private void Compute()
    {
        // collisionMap and colorMap share the same width * height length from Setup.
        for (int i = 0; i < this.colorMap.Length; i++)
        {
            this.collisionMap[i] = false;
        }
        for (int i = 0; i < this.blocks.Count; i++)
        {
            Vector3 v = this.blocks[i].localPosition;
            // Block positions are room-local with y pointing down, so y is negated to get the row.
            this.collisionMap[this.Convert((int)v.x, -(int)v.y)] = true;
        }

        for (int i = 0; i < this.sources.Count; i++)
        {
            this.sources[i].ClearIntensityMap();
            if (this.sources[i].Light.IsActive)
                this.ComputeSource(this.sources[i]);
        }
    }
    private void Draw()
    {
        this.Clear();
        for (int i = 0; i < this.sources.Count; i++)
        {
            // Intensity and Color are read here every frame, so changing them needs no recompute.
            Color color = this.sources[i].Light.Color * this.sources[i].Light.Intensity;
            for (int y = 0; y < this.height; y++)
            {
                for (int x = 0; x < this.width; x++)
                {
                    int pos = this.Convert(x, y);
                    this.colorMap[pos] += color * this.sources[i].intensityMap[pos];
                }
            }
        }
    }
    private void Clear()
    {
        for (int i = 0; i < this.colorMap.Length; i++)
        {
            this.colorMap[i] = Color.black;
        }
    }
    private void Commit()
    {
        this.texture.SetPixels(0, 0, this.width, this.height, this.colorMap);
        this.texture.Apply();
    }

    /// <summary>
    /// Only pixels from X - checkDist up to but not including X + checkDist, and the same in y, are
    /// visited.
    /// </summary>
    private void ComputeSource(Source source)
    {
        int checkDist;
        // The lighting's Mix setting widens the reach by Mix - 1 tiles, never by less than zero.
        int mixRadius = (int)this.Settings.Mix - 1;
        if (mixRadius < 0)
            mixRadius = 0;
        checkDist = source.Light.Radius + mixRadius;

        float radius = checkDist;
        // Small radii are shrunk by 0.8. For example, Radius 2 with Mix 1 gives checkDist 2 and
        // radius 1.6, so a neighbouring tile gets 1 - 1/1.6 = 0.375 and tiles 1.6 or more away get
        // nothing.
        if (radius < 4)
            radius *= 0.8f;
        float outerRadius = radius;

        Vector2 lightCenter = new Vector2(source.Light.X, source.Light.Y);
        int xBegin = source.Light.X - checkDist;
        int xEnd = source.Light.X + checkDist;
        int yBegin = source.Light.Y - checkDist;
        int yEnd = source.Light.Y + checkDist;
        for (int x = xBegin; x < xEnd; x++)
        {
            for (int y = yBegin; y < yEnd; y++)
            {
                int pos = this.Convert(x, y);
                if (x > -1 && x < this.width && y > -1 && y < this.height)
                {
                    Vector2 v = new Vector2(x, y);
                    float dist = 1 - ((v - lightCenter).magnitude / outerRadius);
                    if (dist > 0)
                    {
                        bool col;
                        int collisions = IsCollisionBetween(source.Light.X, source.Light.Y, x, y, out col);
                        // A count of 2 means a second wall lies on the line. The first wall tile
                        // met is still lit, but tiles behind it stay dark.
                        if (collisions == 2)
                            continue;
                        source.intensityMap[pos] = dist;
                    }
                }
            }
        }
    }
    private int Convert(int x, int y)
    {
        // Maps (x, y) to (y + 1) * width - (x + 1). Each row is stored right to left, so (0, 0)
        // maps to width - 1 and (width - 1, 0) maps to 0.
        y += 1;
        x += 1;
        return y * this.width - x;
    }
    /// <summary>
    /// Walks a Bresenham line from (x0, y0) to (x1, y1), counting blocked tiles including both
    /// ends. It returns as soon as the count passes 1. col1 reports whether the end tile itself was
    /// blocked.
    /// </summary>
    private int IsCollisionBetween(int x0, int y0, int x1, int y1, out bool col1)
    {
        int dx = Math.Abs(x1 - x0);
        int dy = Math.Abs(y1 - y0);
        int sx = x0 < x1 ? 1 : -1;
        int sy = y0 < y1 ? 1 : -1;
        int err = dx - dy;
        Boolean col = false;
        int ret = 0;
        while (true)
        {
            if (CheckTile(x0, y0))
            {
                ret += 1;
                if (ret > 1)
                {
                    col1 = false;
                    return ret;
                }
                if (x0 == x1 && y0 == y1)
                    col = true;
            }
            if (x0 == x1 && y0 == y1)
            {
                col1 = col;
                return ret;
            }

            // Standard Bresenham error step: err tracks the offset from the ideal line, and a
            // diagonal step moves both x and y.
            int e2 = 2 * err;
            if (e2 > -dy)
            {
                err -= dy;
                x0 += sx;
            }

            if (e2 < dx)
            {
                err += dx;
                y0 += sy;
            }
        }
    }
    private bool CheckTile(int x, int y)
    {
        return this.collisionMap[this.Convert(x, y)];
    }

    #endregion
    #region IRoomObjectTransitions

    public void EnterTransitionBegin()
    {
        this.Activate();
    }
    /// <summary>
    /// The lighting keeps updating during room transitions. It is started at the start of entering
    /// and stopped only when exiting ends.
    /// </summary>
    public void EnterTransitionTick(float f)
    {
        this.Tick();
    }
    public void EnterTransitionEnd() { }

    public void ExitTransitionBegin() { }
    public void ExitTransitionTick(float f)
    {
        this.Tick();
    }
    public void ExitTransitionEnd()
    {
        this.Deactivate();
    }

    public void PreExitBegin() { }
    public void PreExitTick(float f) { }
    public void PreExitEnd() { }

    #endregion
}
