/// <summary>A menu item that touch controls can run or set.</summary>
public interface IMenuSelectable {
    void Function();
    void SetPercent(float percent);
}
