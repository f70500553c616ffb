using System.Collections;

/// <summary>Where the profiles are stored: the save slots and the global profile.</summary>
public interface IProFileInterface {
    bool SuccessfulLoad { get; }

    void Start();
    IEnumerator Save(Profile profile, GlobalProfile globalProfile);
    void SaveGlobal(GlobalProfile globalProfile);
    IEnumerator Load(Profile profile);
    void LoadGlobal(GlobalProfile globalProfile);
    bool Delete(Profile profile);
    void FastCheck(Profile profile, out SelectSaveLayer.SaveFileCheck result);
}
