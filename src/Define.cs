/// <summary>
/// 共通の定義
/// </summary>
public static class Define
{
    public static class WeaponAttribute
    {
        /// <summary>
        /// Same value as the equipment table's AttributeType.None, under a shorter path.
        /// </summary>
        public const Entity_EquipData.Param.AttributeType None = Entity_EquipData.Param.AttributeType.None;
    }
}
