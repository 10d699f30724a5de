using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Destroys its GameObject interval seconds after Start.
/// </summary>
public class AutoDestroy : MonoBehaviour {

	// 持続時間
	[SerializeField]
	private float interval = 2f;

	// Use this for initialization
	void Start () {
		StartCoroutine (DelayDestroy ());
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	// 指定秒後に自身を破棄する
	private IEnumerator DelayDestroy () {

		// Scaled time, so pausing with timeScale 0 delays the destroy.
		yield return new WaitForSeconds (this.interval);
		Destroy (this.gameObject);
	}

}
