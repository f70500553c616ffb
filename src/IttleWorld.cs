using Core;
using UnityEngine;

using World.Interfaces;
using Core.Settings;

/// <summary>
/// Ticks the world through the update manager, at most once per rendered frame when the world asks
/// to wait.
/// </summary>
public class IttleWorld : MonoBehaviour, IUpdatable
{
	public IWorld World { get; private set; }
    public int UpdateOrder { get { return Constants.UpdateOrder.World; } }
    public int StartOrder { get { return UpdateOrder; } }

	private bool waitForRender;

    private void Awake()
    {
        Utility.Components.ShowErrorOnMultipleInstances<IttleWorld>(this);

        waitForRender = false;
		UpdateManager.Add(this, UpdateLayer.Default);
    }

    public void Initialize()
    {
    }

    public void Cleanup()
    {
    }

    public void Tick()
	{
		// Once World reports WaitingForRender, further ticks are skipped until Update, which Unity
		// runs once per frame, clears the flag.
		if (waitForRender == false)
		{
			World.Tick();
			waitForRender = World.WaitingForRender;
		}
	}

	public void LateTick()
	{
		
	}

	private void Update()
	{
		waitForRender = false;
	}
	
    public void SetWorld(IWorld world)
    {
        // World can be set only once; a second call throws.
        if (World != null)
            throw new System.InvalidOperationException("Can't set the world twice.");

        World = world;
    }

}
