namespace World.Interfaces {
    /// <summary>An object added to the world (IWorld.AddObject) that follows the room and zone changes.</summary>
    public interface IWorldObject {
        void PreRoomTransitionBegin(ITransportationObject triggeredObject, bool restartingRoom);
        void PreRoomTransitionTick(float f);
        void PreRoomTransitionEnd();
        void RoomTransitionBegin(ITransportationObject triggeredObject);
        void RoomTransitionTick(float f);
        void RoomTransitionEnd();
        void ZoneTransitionBegin(ITransportationObject triggeredObject, bool restartingRoom);
        void ZoneTransitionFadeOutTick(float f);
        void ZoneTransitionFadeOutEnd();
        void ZoneTransitionFadeInBegin();
        void ZoneTransitionFadeInTick(float f);
        void ZoneTransitionEnd();
    }
}
