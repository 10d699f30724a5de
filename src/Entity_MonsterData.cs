/*
 * Holds the monster table as a Unity asset, and each row also serves as the live battle state of
 * one monster. A battle instance comes from CreateCopy, which copies the table columns, sets HpMax
 * from the copied HP and rolls one drop number, while the turn counters and defense debuff start
 * at zero. Turns work by counting up: AddTurn raises TurnCount until it reaches MaxTurn, the base
 * TurnCountMax plus any delay in TurnPlus, and IsMyTurn then lets a living monster act. Drop
 * checks compare that single roll against running sums of the drop rates, so at most one drop kind
 * comes out.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

//Entity_Monster_Dataクラス
public class Entity_MonsterData : ScriptableObject{
	public List<Sheet> sheets = new List<Sheet>();
    [Serializable]
   public class Sheet{
		public string             name = string.Empty;
		public List<Param>  list = new List<Param>();
   }

    [Serializable]
	public class Param{
		public int      MonsterID;
		public string   MonsterImage;

        public string   MonsterName;
		public int      MonsterSize;
		public int      MonsterAtt;
		public int      MonsterHp;
		public int      MonsterAtk;
		public int      MonsterDef;
		public int      MonsterMag;
        
        public int      MonsterAgi;
        public int      ActRate01;		        //通常攻撃確率
        public int      ActRate02;		        //特殊攻撃確率
        public int      ActRate03;		        
        public int      ActRate04;		        
        public int      ActRate05;		        
        public int      ActRate06;		        
        public int      ActRate07;		        
        public int      ActRate08;		        //全体攻撃
        public int      ActRate09;		        //脱皮
        public int      ActRate10;		        //分裂


		public int      MonsterGold;
		public int      MonsterExp;
		public int      DropItemId;	    //ドロップアイテム ID
		public int      DropItemRate;	    //ドロップアイテム 確率
		public int      DropEquipId;	    //ドロップ装備 ID
		public int      DropEquipRate;	    //ドロップ装備 確率
		public int      DropMaterialId;	//ドロップ素材 ID
		public int      DropMaterialRate;	//ドロップ素材 確率
		public int      DropCrystalRate;	//ドロップクリスタル 確率

        // 英語版追加
        public string MonsterNameEn;     

        //============================================

        // ターン制のために追加
        public int TurnCount = 0;	//経過ターン数
        /// <summary>
        /// Base number of ticks before the monster acts; InitMaxTurn caps it at 7.
        /// </summary>
        public int TurnCountMax;	//基本ターン数

		/// <summary>
		/// Extra delay on top of TurnCountMax; AddMaxTurn keeps the total at or below 7, and
		/// ResetTurn clears it.
		/// </summary>
		public int TurnPlus = 0;  // 追加ターン数　0止め

        public int HpMax;	//MAXHP
		/// <summary>
		/// Share of defense removed, kept within 0..1 by AddDownDefPercent.
		/// </summary>
		public float DownDefPercent = 0;  // 能力減少効果

        /// <summary>
        /// Rolled once per copy, so repeated drop checks on the same monster give the same answer.
        /// </summary>
        public int DropItemRandomPercent;	// ドロップ判定用乱数



        public enum SizeType
        {
            S       = 1,
            M       = 2,
            L       = 3,
        };
        public SizeType Size
        {
            get { return (SizeType)MonsterSize; }
        }

        /// <summary>
        /// Compares enum names exactly and case-sensitively, so "M" gives M while "m" or an unknown
        /// name falls back to S.
        /// </summary>
        public static SizeType GetSizeType(string sizeName)
        {
            foreach (SizeType sizeType in Enum.GetValues(typeof(SizeType)))
            {
                if ( sizeType.ToString() == sizeName )
                {
                    return sizeType;
                }
            }
            return SizeType.S;
        }

        // パラメータを再設定する
        public Param() { }

        /// <summary>
        /// TurnCount, TurnPlus and DownDefPercent are not copied, so each copy starts its turns and
        /// debuff from zero.
        /// </summary>
        public Param( Param param ){
            MonsterID =param.MonsterID ;      // モンスターID
            MonsterImage =param.MonsterImage;   //画像のパス

            MonsterName =param.MonsterName;    //名称
            MonsterSize =param.MonsterSize;    //サイズ
            MonsterAtt =param.MonsterAtt;      //属性
            TurnCountMax = param.TurnCountMax;	//基本ターン数

            MonsterHp =param.MonsterHp;       //  体力 MAXHp
            MonsterAtk =param.MonsterAtk;     //  力	
            MonsterDef =param.MonsterDef;     //  防御
            MonsterMag =param.MonsterMag;     //  魔力
            MonsterAgi =param.MonsterAgi;     //  素早さ
            ActRate01 =param.ActRate01;		    //通常攻撃確率
            ActRate02 =param.ActRate02;		    //特殊攻撃確率
            ActRate03 =param.ActRate03;		    
            ActRate04 =param.ActRate04;		    
            ActRate05 =param.ActRate05;		    
            ActRate06 =param.ActRate06;		    
            ActRate07 =param.ActRate07;		    
            ActRate08 =param.ActRate08;		    //全体攻撃
            ActRate09 =param.ActRate09;		    //脱皮
            ActRate10 =param.ActRate10;		    //分裂

            MonsterGold =param.MonsterGold;		    //ドロップ金額
            MonsterExp =param.MonsterExp;		    //経験
            DropItemId =param.DropItemId;	    //ドロップアイテム ID
            DropItemRate =param.DropItemRate;	    //ドロップアイテム 確率
            DropEquipId =param.DropEquipId;	    //ドロップ装備 ID
            DropEquipRate =param.DropEquipRate;	    //ドロップ装備 確率
            DropMaterialId =param.DropMaterialId;	//ドロップ素材 ID
            DropMaterialRate =param.DropMaterialRate;	//ドロップ素材 確率
            DropCrystalRate =param.DropCrystalRate;	//ドロップクリスタル 確率

            // 海外版追加
            MonsterNameEn =param.MonsterNameEn;    //名称

            // A fresh roll for each copy, so two copies of the same row can drop different things.
            DropItemRandomPercent = Lib.GetRandomValue(100);
            // HpMax comes from the source's current MonsterHp, so copying a damaged monster makes
            // its reduced HP the new maximum.
            HpMax = this.MonsterHp;
        }

        public Param CreateCopy(){
            return new Param(this);
        }

        // 取得時に言語に応じた文字列を返す
        public string Name
        {
            get
            {
                return StringData.IsLangJp() ? MonsterName : MonsterNameEn;
            }
        }

        public int DefCalced{
            // Removes the debuffed share, truncated to int: defense 40 with DownDefPercent 0.25
            // gives 40 - 10 = 30, and at 1.0 it reaches 0.
            get { return Mathf.Max(0, MonsterDef - (int)(MonsterDef * DownDefPercent)); }
        }
        public void AddDownDefPercent(float percent){
            DownDefPercent = Mathf.Clamp(DownDefPercent + percent, 0, 1);
        }

        public void UpdateSkillParamByTurn()
        {
            // How far the debuff drops each turn is decided by PlayerData.MinusSkillParamByTurn.
            DownDefPercent = PlayerData.MinusSkillParamByTurn(DownDefPercent);
        }

		// ダメージを加算する
		public void AddDamage(int damage){ MonsterHp = Mathf.Max(0, MonsterHp - damage); }
        
        // 回復 最大値を超えない HPの上昇を返す
        public int AddHp(int plus){
            int nowHp = MonsterHp;
			// Caps at HpMax and returns the real gain: HP 80 of 100 healed by 50 ends at 100 and
			// returns 20.
			MonsterHp = Mathf.Min( (MonsterHp + plus), HpMax);
			return MonsterHp - nowHp;
        }

        // HPが空なら死亡
        public bool IsDead(){
            return MonsterHp <= 0;
        }

		// ターンの経過
		public void AddTurn()
		{
			// Stops at MaxTurn, so extra ticks while the monster waits to act are not banked.
			TurnCount = Mathf.Clamp(TurnCount + 1 , 0, MaxTurn);
		}

		// 自分のターンかどうか
		public bool IsMyTurn()
		{
			if (IsDead()){
				return false;
			}
			// A dead monster never gets a turn, even with TurnCount at the limit.
			return TurnCount >= MaxTurn;
		}

        public bool IsHpFull(){
            return HpMax == MonsterHp;
        }


		// ターンを初期化する
		public void ResetTurn()
		{
			TurnCount = 0;
			TurnPlus = 0;
		}
		// 追加ターン数を加算する
		public int AddMaxTurn( int turn )
		{
            int ret = 0;

			int nowPlus = TurnPlus;
			// TurnPlus is raised first and the total then checked against the cap of 7; while
			// under the cap the whole delay applies and turn is returned.
			TurnPlus += turn;

            // 7ターン以上でキャンセル

            if (MaxTurn > 7)
            {
				// Over the cap, TurnPlus is cut back so that MaxTurn becomes 7, and ret is how
				// much of the delay actually went into TurnPlus.
				TurnPlus = Mathf.Max(0, 7 - TurnCountMax);
				ret = TurnPlus - nowPlus;
            }
            else
            {
                return turn;
            }

            if (turn > ret )
            {
                // The rest of the delay is taken from progress instead: TurnCountMax 5, TurnPlus
                // 1, TurnCount 3 and turn 3 leave TurnPlus 2, ret 1 and TurnCount 1, and 3 is
                // returned.
                TurnCount  = TurnCount - (turn - ret);
                if (TurnCount >= 0)
                {
                    // 進んでる分がリミットを超えない場合
                    return turn;
                }
                else
                {
                    // 進んでる分がリミットを越える場合
                    ret = Mathf.Max(turn + TurnCount, 0);
                    // When progress runs out, the count stops at 0 and only the delay actually
                    // applied is returned: the same case with TurnCount 1 drives it to -1, so ret
                    // becomes 2 and TurnCount 0.
                    TurnCount = 0;
                }
            }

            return ret;
		}

		// プレイヤーのターンに戻す
		public void SetMyTurn()
		{
			// Makes IsMyTurn true at once for a living monster.
			TurnCount  = MaxTurn;
		}
        public int MaxTurn
        {
            get { return this.TurnCountMax + this.TurnPlus; }
        }

        public bool IsHaveDropTreasure()
        {
            return IsHaveDropItem() || IsHaveDropEquip() || IsHaveDropMaterial() || IsHaveDropCrystal();
        }

        // ドロップ判定
        public bool IsHaveDropItem()
        {
			// The roll must fall below DropItemRate; an id of -1 means this row has no item.
			return (DropItemId > -1 && this.DropItemRate > DropItemRandomPercent);
        }
        public bool IsHaveDropEquip()
        {
            if (IsHaveDropItem())
            {
                return false;
            }
            // Rates add up: with item 10, equip 20, material 30 and crystal 5, a roll of 25 gives
            // the equipment and a roll of 60 the crystal, and each check first rules out the kinds
            // before it.
            return (DropEquipId > -1 && (this.DropItemRate + this.DropEquipRate)> DropItemRandomPercent);
        }
        public bool IsHaveDropMaterial()
        {
            if (IsHaveDropItem() || IsHaveDropEquip())
            {
                return false;
            }
            return (DropMaterialId > -1 && (this.DropItemRate + this.DropEquipRate + this.DropMaterialRate) > DropItemRandomPercent);
        }
        public bool IsHaveDropCrystal()
        {
            if (IsHaveDropItem() || IsHaveDropEquip() || IsHaveDropMaterial())
            {
                return false;
            }

            // Crystal has no id column, so only the summed rates decide it; a roll at or above the
            // full sum drops nothing.
            return ((this.DropItemRate + this.DropEquipRate + this.DropMaterialRate + this.DropCrystalRate) > DropItemRandomPercent);
        }


        // 属性関連
        public enum AttrType	// 属性テーブル
        {
            None,   //無し	
            Ice,	//氷
            Fire,	//火
            Light,	//光
            Dark,	//闇
            Dragon,	//竜

        };

        // アイテム、装備の属性から弱点属性を取得できるように
        public static AttrType GetWeakAttrType(int monsterAttr)
        {
            // A plain cast, so the int must follow this enum's numbering (Ice 1, Fire 2), not that
            // of Entity_EquipData's AttributeType.
            return (AttrType)monsterAttr;
        }

        // 属性が弱点属性かどうか
        public bool IsEffectiveAttackType(AttrType type)
        {
            // A monster without an attribute has no weakness, so no attack type counts as
            // effective against it.
            if (this.MonsterAtt == (int)AttrType.None)
            {
                return false;
            }
            return this.MonsterAtt == (int)type;
        }


		// 初期ターン数を入れて　加速回数
		public void InitMaxTurn( int turn)
		{
			// Applies the same ceiling of 7 that AddMaxTurn keeps on the total.
			TurnCountMax = Mathf.Min(turn,7);
		}
	};
};
