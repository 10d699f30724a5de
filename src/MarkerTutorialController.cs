/*
 * Blinks the assigned arrow by hiding it and showing it again, each state lasting intervalBlink
 * seconds, in a coroutine started from Start that loops while gameObject is not null.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 発光矢印制御
/// </summary>
public class MarkerTutorialController : MonoBehaviour {
	/// <summary>
	/// ON/OFF間隔
	/// </summary>
	[SerializeField]
	private float intervalBlink = 0.5f;
	/// <summary>
	/// 発光矢印
	/// </summary>
	[SerializeField]
	private GameObject imageArrow;

	void Start() {
		StartCoroutine(StartBlink());
	}

	void Update() {
	}

	/// <summary>
	/// 点滅開始
	/// </summary>
	private IEnumerator StartBlink()
	{
		while(gameObject != null)
		{
			yield return new WaitForSeconds(intervalBlink);
			imageArrow.SetActive(false);

			yield return new WaitForSeconds(intervalBlink);
			imageArrow.SetActive(true);
		}
	}
}
