using UnityEngine;
using UnityEngine.UI;

public class StringLoad : MonoBehaviour {
    [SerializeField]
    private Str stringId = default(Str);

	// Use this for initialization
	void Start () {
        // Runs once at Start, so a Text already showing keeps that string. Objects without a Text
        // component are left untouched.
        var text = GetComponent<UnityEngine.UI.Text>();
        if( text != null ){
            text.text = StringData.Get(this.stringId);
        }
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
