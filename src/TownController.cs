/// <summary>
/// Holds the town place labels that are not TownData.Place members. A member's name is stored in
/// PlayerData.currentTownPlace, so it must match a scenario label.
/// </summary>
public class TownController
{
    public enum TownPlace
    {
        MayohDeadReturn,    // 死んで戻った時
        EndingMayoh,        // エンディング進行中
    }
}
