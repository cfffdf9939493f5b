/*
 * Reply-bubble button: opens the improve dialog for this bubble's text and vote buttons, then
 * hides both adv images.
 */
using UnityEngine;
using UnityEngine.UI;

public class MejorarRespuestaScript : MonoBehaviour {

	public ColocarTextoScript colocarTextos;
	public Text textoRpta;
	public Image adv1;
	public Image adv2;
	public Button pos;
	public Button neg;

	public void MejorarBoton(){
		colocarTextos.AbrirMejorarPregunta (textoRpta,pos,neg);
		adv1.gameObject.SetActive (false);
		adv2.gameObject.SetActive (false);
	}
}
