/*
 * Prompts the player for a store review until they accept: a saved flag gates a yes/no dialog, and
 * choosing yes sets the flag before opening the store page.
 */
using UnityEngine;

public class ReviewManager
{
	#region const & readonly

	// ---------------------------------------------
	// キー
	const string KEY_REVIEW_IS_REVIEWD = "ReviewManager.IsReviewed"; // レビュー書いた

	#endregion

	#region static method

    // レビュー表示
    public static void ShowReview(GameObject parent = null) {
        
		if (IsReviewed ()) {
			Debug.Log ("Player already reviewed.");
			return;
		}

		DialogYesNo.Show(
			(int)DialogId.None,
			parent,
			StringData.Get(Str.RM_MSG_REVIEW),
			StringData.Get(Str.RM_BUTTON_REVIEW),
			StringData.Get(Str.RM_BUTTON_CANCEL),
			(int dialogId, DialogYesNo.Result result) => {
                // Either button plays the sound, but Cancel leaves the flag unset, so the prompt
                // can appear again on a later call.
                SoundManager.GetInstance().PlaySE(SoundManager.SE.ButtonPush);
				if (result == DialogYesNo.Result.ButtonYes) {
					ShowReviewPage ();
				}
			}
		);
    }

    // レビューページ表示
    static void ShowReviewPage() {

		// レビューページ開いたら記録に残す
		// ※レビューページ閉じた後にレビュー有無を判定する方法が無さそうなので、
		//   開いたら記録に残す方式にしてます。
		SetReviewed(true);

        Application.OpenURL("market://details?id=com.braritor.darkblood2"); // 　Google Play Store のレビューページへ
    }

    // レビュー済み判定
    static bool IsReviewed() {
		// A key that was never saved reads as FLAG.OFF, so a new player counts as not reviewed.
		return Lib.IsFlagByInt(PreviewLabs.PlayerPrefs.GetInt(KEY_REVIEW_IS_REVIEWD, (int)FLAG.OFF));
    }

    // レビュー済み設定
    static void SetReviewed(bool isReviewed) {
		PreviewLabs.PlayerPrefs.SetInt(KEY_REVIEW_IS_REVIEWD, Lib.GetIntValueByBool(isReviewed));
    }

    #endregion
}
