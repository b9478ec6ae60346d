using UnityEngine;
using App.Model;

/// <summary>
/// Empty component with no behaviour; any reference to it gains nothing from its lifecycle methods.
/// </summary>
public class LoginBonusModule : MonoBehaviour
{
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
