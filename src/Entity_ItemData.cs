/*
 * Holds the consumable item table as a Unity asset, in named sheets of Param rows. Each row keeps
 * Japanese and English text side by side and returns the one that matches StringData.IsLangJp
 * whenever Name, Comment1 or Comment2 is read. ItemType and ItemTarget are exposed as EffectType
 * and TargetType by plain casts, with no range check.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

//Entity_Item_Dataクラス
public class Entity_ItemData : ScriptableObject{
	public List<Sheet>  sheets = new List<Sheet>();

    [Serializable]
	public class Sheet{
		public string			name = string.Empty;
		public List<Param>	list = new List<Param>();
	}

    [Serializable]
	public class Param{
		public int	    ItemID;		    //パラメータ番号
		public string	ItemImage;	    //画像のパス
		public string	ItemName;	    //名前
		public int	    ItemRare;	    //レア度
		public int	    ItemType;	    //使用区分
		public int	    ItemTarget;	    //効果対象区分
		public int	    ItemAtt;
		public int	    EffectVolume;   //効果量
		public int	    ItemPrice;	    //値段
		public string	EffectPath;	    //演出のパス
		public string	ItemComment1;	//説明(日本語)
		public string	ItemComment2;	//説明(使用方法,購入場所)
		public string	ItemNameEn;	    //名前(英語)
		public string	ItemComment1En;	//説明(英語)
		public string	ItemComment2En;	//説明(使用方法,購入場所)(英語)

		public string Name{
			get{
				return StringData.IsLangJp() ? ItemName : ItemNameEn;
			}
		}

		public string Comment1{
			get{
				return StringData.IsLangJp() ? ItemComment1 : ItemComment1En;
			}
		}

		public string Comment2{
			get{
				return StringData.IsLangJp() ? ItemComment2 : ItemComment2En;
			}
		}

	    /// <summary>
	    /// Numbering starts at 1, so an ItemType of 0 or above 19 casts to a value with no named
	    /// member.
	    /// </summary>
	    public enum EffectType{
		    Healing = 1,    //回復
		    Damage = 2,     //攻撃
		    Antidote = 3,   //解毒
		    RecoverStone = 4,   //石化回復
		    CurseCancelation = 5,   //行動キャンセル
		    Escape = 6,     //逃げる
		    Blinding = 7,   //目くらまし
		    LevelUp = 8,     //レベルアップ
		    CompleteRecovery = 9,     //復活改
		    RandomBox = 10,     //ランダムボックス
		    LevelUpCard = 11,     //レベルアップカード
		    PowerUpPhyAtk = 12,     // 攻撃２倍
		    PowerUpEvasionRate = 13,     // 回避パワーアップ
		    ProtectCurseDead = 14,     // 呪い死守り
		    WitchEye = 15,	// 魔女の目

		    WarpStone = 16,  // ワープ石

		    PowerUpHpMax = 17,  // HP上昇
		    RecoverStamina = 18,  // スタミナ回復

		    BossWeakning = 19,  // ボス弱体化


	    };
		public EffectType Type{
			get{ return (EffectType)ItemType; }
		}

		public enum TargetType{
			EnemyAll,    //敵全体
			Player,     //プレイヤー
			PlayerInBattle,     //戦闘中プレイヤー
			EnemyRandom     // ランダム敵単体
		}
		

		/// <summary>
		/// Unlike EffectType, TargetType starts at 0, so an ItemTarget of 0 means EnemyAll.
		/// </summary>
		public TargetType Target{
			get{ return (TargetType)ItemTarget; }
		}

		/// <summary>
		/// Integer division rounds down: an ItemPrice of 99 sells for 19.
		/// </summary>
		public int SellPrice{
			get{
				return ItemPrice / 5;
			}
		}

		public string ImagePath{
			get {return "Images/Item/"+ItemImage; }
		}

	};
};
