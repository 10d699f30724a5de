/*
 * Wraps one equipment data record with per-item state: a plus value, an unknown flag and a quality
 * status. Atk, Mag, DefPhy and DefMag scale the record's base value by the status multiplier from
 * GetPowerWithStatus. They add the plus value only when the item kind matches, then truncate to
 * int and clamp at zero. SetInitRandomStatus and SetInitUnknownStatus roll the status, and PowerUp
 * raises the plus up to the cap from MaxPlus. Name builds a localized display string from these
 * parts, or a type-only name while the item is unknown.
 */
using UnityEngine;

public class EquipItemInfo
{
    /// <summary>
    /// Copied from equipData.Id once in the constructor.
    /// </summary>
    private int equipId;// 装備ID
    private int plusAtk;// プラス攻撃力
    private bool isUnknown;// 不明かどうか
    private Entity_EquipData.Param equipData;// 装備データ
    /// <summary>
    /// Public and writable, and used as an index into StatusNameList by StatusName.
    /// </summary>
    public StatusType Status;// 装備状態

    /// 装備状態.
    public enum StatusType
    {
        /// <summary>
        /// The member order must match StatusNameList, because StatusName indexes that array with
        /// (int)Status.
        /// </summary>
        Normal,     // 通常
        Masterpiece,    // 名品
        Cursed,     // 呪い
        Broken,     // 破損
    }

    // 装備状態を文字列に
    static Str[] StatusNameList =
    {
        Str.EWC_WEAPON_STATUS_TYPE_NORMAL, Str.EWC_WEAPON_STATUS_TYPE_MASTER, Str.EWC_WEAPON_STATUS_TYPE_CURSED, Str.EWC_WEAPON_STATUS_TYPE_BROKEN,
    };

    // コンストラクタ
    public EquipItemInfo(Entity_EquipData.Param equipData, int plusAtk = 0, bool isUnknown = false, StatusType status = StatusType.Normal)
    {
        // A null record is only logged; execution continues to the Id read below.
        if (equipData == null)
            Debug.LogError("EquipItemInfo error : equipData is null!!!");

        equipId = equipData.Id;
        this.plusAtk = plusAtk;
        this.isUnknown = isUnknown;
        Status = status;
        this.equipData = equipData;
    }

    /// <summary>
    /// 装備ID.
    /// </summary>
    /// <value>The identifier.</value>
    public int Id
    {
        get { return equipId; }
    }

    /// <summary>
    /// プラス部分攻撃力.
    /// </summary>
    /// <value>The identifier.</value>
    public int PlusAtk
    {
        get { return plusAtk; }
    }

    /// <summary>
    /// 不明状態
    /// </summary>
    /// <value>The name.</value>
    public bool IsUnknown
    {
        get { return isUnknown; }
        set { isUnknown = value; }
    }

    /// <summary>
    /// 装備データ.
    /// </summary>
    /// <value>The name.</value>
    public Entity_EquipData.Param EquipData
    {
        get { return equipData; }
    }


    /// <summary>
    /// 攻撃力.
    /// </summary>
    /// <value>The identifier.</value>
    public int Atk
    {
        get
        {
            // Example: base Atk 10 while Cursed gives 5.0, which truncates to 5; a +3 physical
            // weapon then gives 8. With a plus of -7 the sum is -2, clamped to 0.
            return Mathf.Max(0, (int)GetPowerWithStatus(equipData.Atk) + (equipData.IsPhysicalWeapon() ? plusAtk : 0));
        }
    }

    /// <summary>
    /// 魔力.
    /// </summary>
    /// <value>The identifier.</value>
    public int Mag
    {
        get
        {
            return Mathf.Max(0, (int)GetPowerWithStatus(equipData.Mag) + (equipData.IsMagicalWeapon() ? plusAtk : 0));
        }
    }

    /// <summary>
    /// 物理回避.
    /// </summary>
    /// <value>The eva phy.</value>
    public int EvaPhy
    {
        // Physical evasion ignores both the status multiplier and the plus value.
        get { return Mathf.Max(0, (int)equipData.EvaPhy); }
    }

    /// <summary>
    /// 物理防御.
    /// </summary>
    /// <value>The identifier.</value>
    public int DefPhy
    {
        // The plus adds to both defence values for armor, accessory or shield items, not only to
        // the larger one.
        get { return Mathf.Max(0, (int)GetPowerWithStatus(equipData.DefPhy) + ((equipData.IsArmorOrAccessory() || equipData.IsShield()) ? plusAtk : 0)); }
    }

    /// <summary>
    /// 魔法防御.
    /// </summary>
    /// <value>The identifier.</value>
    public int DefMag
    {
        get { return Mathf.Max(0, (int)GetPowerWithStatus(equipData.DefMag) + ((equipData.IsArmorOrAccessory() || equipData.IsShield()) ? plusAtk : 0)); }
    }

    /// <summary>
    /// 敏捷.
    /// </summary>
    /// <value>The identifier.</value>
    public int Agi
    {
        // Agility comes only from the PlusAgi special effect, which uses SpecialFuncParam as a
        // flat amount.
        get { return Mathf.Max(0, (int)(equipData.SpecialEffect == Entity_EquipData.Param.SpecialFumcType.PlusAgi ? equipData.SpecialFuncParam : 0f)); }
    }

    /// <summary>
    /// プラス文字列.
    /// </summary>
    /// <value>The name.</value>
    public string PlusNumber
    {
        get
        {
            if (PlusAtk != 0)
            {
                // Negative values already carry their own minus sign, so only positives get "+";
                // zero yields an empty suffix in Name.
                return (PlusAtk > 0 ? "+" : "") + PlusAtk.ToString();
            }
            return "";
        }
    }

    /// <summary>
    /// 装備名.
    /// </summary>
    /// <value>The name.</value>
    public string Name
    {
        get
        {
            if (IsUnknown)
                return StringData.Format(Str.EWC_WEAPON_TYPE_UNKNOWN_FORMAT, equipData.TypeName);

            // Arguments are passed in the order status name, material, name, plus string to the
            // localized format.
            return string.Format(StringData.Get(Str.EWC_WEAPON_NAME_FORMAT), StatusName, equipData.Material, equipData.Name, PlusNumber);
        }
    }

    public void SetInitRandomStatus(bool isUnknown = true, bool isPositiveOnly = false)
    {
        // Clears any earlier plus before re-rolling the status.
        plusAtk = 0;
        SetInitUnknownStatus(isUnknown, isPositiveOnly);
    }

    public void SetInitUnknownStatus(bool isUnknown, bool isPositiveOnly = false)
    {
        this.isUnknown = isUnknown;

        int rnd = Lib.GetRandomValue(100);

        int masterPieceRate = isPositiveOnly ? 20 : 5;
        int cursedRate = isPositiveOnly ? 0 : 10;
        int brokenRate = isPositiveOnly ? 0 : 25;
        Debug.LogFormat("SetInitUnknownStatus: Unknown:{0} Master:{1}% Cursed:{2}% Broken:{3}%", isUnknown, masterPieceRate, cursedRate, brokenRate);

        // The rates become cumulative thresholds. By default they are 5, 15 and 40, so rnd below 5
        // is Masterpiece, 5 to 14 Cursed, 15 to 39 Broken and anything else Normal. With
        // isPositiveOnly all three thresholds are 20, so only Masterpiece or Normal can result.
        cursedRate += masterPieceRate;
        brokenRate += cursedRate;

        //確率
        if (masterPieceRate > rnd) Status = StatusType.Masterpiece;
        else if (cursedRate > rnd) Status = StatusType.Cursed;
        else if (brokenRate > rnd) Status = StatusType.Broken;
        else Status = StatusType.Normal;

        //高レアなら必ずノーマル
        if (equipData.Rare >= 10)
        {
            // Rare 10 or higher overrides the roll and the isUnknown argument, always leaving the
            // item Normal and identified.
            Status = StatusType.Normal;
            IsUnknown = false;
        }
    }

    /// <summary>
    /// 武器防具を１ランクパワーアップ（ステータスによる補正は完了後）
    /// </summary>
    public void PowerUp()
    {
        // プラスを1～3段階追加
        int powerUp = UnityEngine.Random.Range(1, 4);
        // The integer Random.Range excludes its upper bound, so the roll is 1 to 3. Example: plus
        // 4, cap 5, roll 3 gives min(7, 5) = 5.
        plusAtk = Mathf.Min(plusAtk + powerUp, MaxPlus());
    }

    /// <summary>
    /// 武器防具パワーアップの対象かどうか
    /// </summary>
    /// <returns><c>true</c>, if power up target was ised, <c>false</c> otherwise.</returns>
    public bool IsPowerUpTarget()
    {
        // 物理武器
        if (equipData.IsPhysicalWeapon()) return true;

        // 盾。防具
        if (equipData.IsArmor()) return true;

        // 魔術武器
        if (equipData.IsMagicalWeapon()) return true;

        // Kinds that none of the three checks above match are not power-up targets.
        return false;
    }

    /// <summary>
    /// パワーアップが可能かどうか
    /// </summary>
    /// <returns><c>true</c>, if power up is can ised, <c>false</c> otherwise.</returns>
    public bool IsCanPowerUp()
    {
        // When MaxPlus returns 0, any non-negative plus makes this false.
        return PlusAtk < MaxPlus();
    }

    /// <summary>
    /// 装備品の最大プラス値
    /// </summary>
    /// <returns>The plus.</returns>
    public int MaxPlus()
    {
        if (equipData.IsPhysicalWeapon())
        {
            // The cap equals the base value, so a fully powered Normal item has twice its base:
            // Atk 12 can reach +12, giving 24.
            return (int)equipData.Atk;
        }
        if (equipData.IsArmor())
        {
            // Armor is capped by the larger of its two defence values; the shield branch below
            // uses the same rule.
            return (int)(equipData.DefPhy >= equipData.DefMag ? equipData.DefPhy : equipData.DefMag);
        }
        if (equipData.IsShield())
        {
            return (int)(equipData.DefPhy >= equipData.DefMag ? equipData.DefPhy : equipData.DefMag);
        }
        if (equipData.IsMagicalWeapon())
        {
            return (int)equipData.Mag;
        }
        // アクセサリ
        return 0;
    }

    /// <summary>
    /// 現在の装備状態名
    /// </summary>
    /// <value>The name of the status.</value>
    public string StatusName
    {
        get
        {
            return StringData.Get(StatusNameList[(int)Status]);
        }
    }

    /// <summary>
    /// 呪いの装備品かどうか
    /// </summary>
    public bool IsCursed
    {
        get
        {
            return Status == StatusType.Cursed;
        }
    }
    
    /// <summary>
    /// ステータスによる補正込みの攻撃力を返す
    /// </summary>
    /// <returns>The with status.</returns>
    /// <param name="power">Power.</param>
    private float GetPowerWithStatus(float power)
    {
        // The float result is truncated to int by the stat properties that call this method.
        float hosei = 1.0f;
        switch (Status)
        {
            // 呪われた＝50%
            case StatusType.Cursed:
                hosei = 0.5f;
                break;
            // 壊れた＝70%
            case StatusType.Broken:
                hosei = 0.7f;
                break;
            // 普通＝100%
            case StatusType.Normal:
                hosei = 1.0f;
                break;
            // 名品＝130%
            case StatusType.Masterpiece:
                hosei = 1.3f;
                break;
        }
        return power * hosei;
    }

}
