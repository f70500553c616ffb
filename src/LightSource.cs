/*
 * Holds one light's tile position, radius, colour, intensity and on/off state for a room's
 * LightMap. Create converts a world tile into room-local coordinates and registers the light, and
 * Destroy unregisters it. The Radius, X, Y and IsActive setters mark the map dirty only when the
 * value really changes and a map is attached. Intensity and Color do not, because the map reads
 * them every frame.
 */
using System;
using Core;
using UnityEngine;

using World.Interfaces;

public class LightSource : MonoBehaviour
{
    #region Variables

    [SerializeField]
    private Int32 _radius = 2;
    [SerializeField]
    private Single _intensity = 1f;
    [SerializeField]
    private Color _color = new Color(1, 1, 1, 1);
    [SerializeField]
    private Int32 _x;
    [SerializeField]
    private Int32 _y;
    [SerializeField]
    private Boolean _active = true;

    private Room owningRoom;
    private LightMap lightMap;

    #endregion
    #region Properties

    public Int32 Radius
    {
        get { return _radius; }
        set
        {
            // Compared before assigning, so setting the same value does not trigger a lighting
            // recompute.
            if (_radius != value && lightMap != null)
                lightMap.LightChanged();
            _radius = value;
        }
    }
    public Boolean IsCreated { get; private set; }
    public Single Intensity
    {
        get { return _intensity; }
        set
        {
            _intensity = value;
        }
    }
    public Color Color
    {
        get { return _color; }
        set
        {
            _color = value;
        }
    }
    public Int32 X
    {
        get { return _x; }
        set
        {
            if (_x != value && lightMap != null)
                lightMap.LightChanged();
            _x = value;
        }
    }
    public Int32 Y
    {
        get { return _y; }
        set
        {
            if (_y != value && lightMap != null)
                lightMap.LightChanged();
            _y = value;
        }
    }
    public Boolean IsActive
    {
        get { return _active; }
        set
        {
            if (_active != value && lightMap != null)
                lightMap.LightChanged();
            _active = value;
        }
    }

    #endregion

    public void Create(Point tilePosition, IRoom owningRoom)
    {
        // Subtracts the room's first tile from the world tile. For example, tile (23, 14) in a
        // room starting at (20, 10) gives local (3, 4).
        Point roomPos = Core.Utility.Position.ToTilePositionFromRoom(owningRoom.RoomID.Data.Index);
        // lightMap is still unset here, so these setters do not notify the map. Register marks it
        // dirty instead.
        this.X = tilePosition.X - roomPos.X;
        this.Y = tilePosition.Y - roomPos.Y;
        this.owningRoom = owningRoom as Room;
        this.lightMap = this.owningRoom.LightMap;
        this.lightMap.Register(this);
        this.IsCreated = true;
    }
    public void Destroy()
    {
        // IsCreated guards against unregistering twice or before Create.
        if (this.IsCreated)
        {
            this.owningRoom.LightMap.Unregister(this);
            this.IsCreated = false;
        }
    }
}
