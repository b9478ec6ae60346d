/*
 * Sets up the control room screen and switches between its two sub-panels. On Awake it puts the
 * shared header into its minimum form and replaces the header button with a localized return
 * button. LeftMenuModule calls ShowPowerUpView or ShowHousingView so that only one of the two
 * modules is active at a time.
 */
using App;


using UI;
using UI.Module;
using UI.Module.Common;
using UI.Module.Common.Header;
using UI.Module.ControllRoom;

using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine;

public class ControlRoomPackage : PackageBase
{
	/// <summary>
	/// View identifiers used by the left menu buttons. PowerUp selects the power-up module, and
	/// every other value selects the housing module.
	/// </summary>
	public enum ViewState
	{
		None = 0,
		PowerUp = 1,
		WallPaper = 2,
		Floor = 3,
		WallA = 4,
		WallB = 5,
		WallC = 6,
		DecorA = 7,
		DecorB = 8,
	}

	[SerializeField]
	private HousingMenuModule housingMenuModule = null;
	[SerializeField]
	private PowerUpMenuModule powerUpMenuModule = null;

	protected override void Awake()
	{
		base.Awake();

		// Base initialization runs first, and then the global header is reconfigured for this
		// screen.
		Singleton<SceneManager>.Instance.ShowHeaderFooterMenu(true, false);
		Singleton<SceneManager>.Instance.ChangeFormHeaderMenu(HeaderMenuModule.FormType.Minimum);
		Singleton<SceneManager>.Instance.SetHeaderMenuButton(Singleton<GameManager>.Instance.LocaleTextManager.GetText("RETURN"), OnClickReturnButton);
	}

	public void ShowPowerUpView()
	{
		if (!powerUpMenuModule.gameObject.activeSelf)
		{
			powerUpMenuModule.gameObject.SetActive(true);
		}
		housingMenuModule.gameObject.SetActive(false);
	}

	public void ShowHousingView()
	{
		powerUpMenuModule.gameObject.SetActive(false);
		if (!housingMenuModule.gameObject.activeSelf)
		{
			housingMenuModule.gameObject.SetActive(true);
		}
	}

	private void OnClickReturnButton()
	{
		Singleton<App.SoundManager>.Instance.PlaySE(App.SeId.CancelOrBack);
		// The default header button is restored before leaving, so the previous scene does not
		// keep this screen's return handler.
		Singleton<SceneManager>.Instance.SetHeaderDefaultMenuButton();
		Singleton<SceneManager>.Instance.PrevScene(true);
	}
}
