// Stand-in for the ad wrapper: no ad service; it only says what it would show.
using UnityEngine;

public class AdmobScript : MonoBehaviour {

	public static AdmobScript admob;

	void Awake () {
		admob = this;
	}

	public void ShowInterstitial () {
		print ("AdmobScript (stand-in): interstitial shown");
	}
}
