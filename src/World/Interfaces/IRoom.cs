/*
 * Declares a room built from RoomSetupData that holds its objects, loads in batches, can be
 * destroyed, and goes through three begin/tick/end phases (enter, pre-exit and exit) when the
 * player moves between rooms.
 */
using UnityEngine;
using World.Factories;

namespace World.Interfaces
{
	/// <summary>A built room: its objects, its loading and its part in the room change protocol.</summary>
	public interface IRoom
	{
		Transform Transform { get; }
		IRoomID RoomID { get; }
		bool HaveFinishedLoading { get; }

		void Initialize(RoomSetupData data);
		void LoadAll();
		float LoadNextBatch();
		void Destroy(bool withMat);

		void AddObject(IRoomObjectTransitions obj);
		void RemoveObject(IRoomObjectTransitions obj);
		void DeactivateAllEnemies(object exception = null);

		/// <summary>
		/// Each phase begins with the door, stair, edge or warp involved, while the matching
		/// IRoomObjectTransitions calls that objects receive take no arguments.
		/// </summary>
		void EnterTransitionBegin(ITransportationObject entryObject);
		void EnterTransitionTick(float f);
		void EnterTransitionEnd();
		void PreExitBegin(ITransportationObject triggeredObject);
		void PreExitTick(float f);
		void PreExitEnd();
		void ExitTransitionBegin(ITransportationObject triggeredObject);
		void ExitTransitionTick(float f);
		void ExitTransitionEnd();
	}
}
