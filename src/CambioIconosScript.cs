using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows icon number codIcono of iconos on this object's Image: the player's or the puppy's face.
/// </summary>
public class CambioIconosScript : MonoBehaviour {

	public int codIcono;
	public Sprite[] iconos;

	public void CambiarIcono(){
		GetComponent<Image> ().sprite = iconos [codIcono];
	}
}
