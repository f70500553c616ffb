using System.Collections.Generic;

/// <summary>The achievements; the first fifteen are numbered as the Google Play ids 00-14.</summary>
public enum Achivement {
    JustDewIt,
    ThreeHoursDungeon,
    KeepinItJenny,
    KeepYourCool,
    Elementary,
    Wanderer,
    ToolAssisted,
    SpeedwayRecord,
    SpeedTribes,
    ALittleCloser,
    FullyLoaded,
    StrangeObject,
    ZoneComplete,
    EverythingOk,
    MovingOn,
    MasterfullyExecutedFailure,
    NumberOneFan,
    SpookyCaveCompleted,
    StratosphericPicnic,
    TechnicalPacifist
}

/// <summary>Called when an achievement service has finished with a report.</summary>
public delegate void achivementSystemDone();

/// <summary>Reports achievements to a platform's achievement service.</summary>
public interface IGotAchivement {
    void UnlockNew(Achivement achivement, achivementSystemDone callback);
    void ReuploadAchivements(List<Achivement> achivements, achivementSystemDone callback);
}

public interface IAchivementManager {
    void UnlockAchivement(int id);
}
