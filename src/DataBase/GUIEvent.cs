/*
 * Forwards click and press callbacks to the method named in Method on Receiver through
 * SendMessage, either at once or after a screen fade. A click sends this GameObject, and a press
 * sends whether the button is down. Input is ignored while the component is disabled, DisableInput
 * is set, AutoFade is fading or PaymentManager is active. The component also shows pressed and
 * inactive sprites.
 */
using System.Collections;
using UnityEngine;

public class GUIEvent : MonoBehaviour
{
	public static bool DisableInput = false;

	public enum Type
	{
		Click,
			Press,
	}
	
	public bool SendClick = true;
	public GameObject Receiver;
	public string Method;
	public bool SendPress;

	public UISprite PressedImage;

	public UISprite InactiveImage;
	private bool _Inactive;
	public bool Inactive {
		get { return _Inactive; }
		set {
			_Inactive = value;
			if (InactiveImage != null) InactiveImage.enabled = _Inactive;
			// Disabling the component makes the enabled checks in OnClick and OnPress drop events.
			this.enabled = !_Inactive;
		}
	}

	public bool SendWithFade;
	/// <summary>
	/// The x, y and z values are passed in that order as the three durations of
	/// AutoFade.FadeScreenProcess.
	/// </summary>
	public Vector3 FadeTime = new Vector3(.3f, .1f, .3f);
	public Color FadeColor = Color.black;
	public bool NoClickSound;
	
	private bool _IsDown;

	void Start()
	{
		if (PressedImage != null)
			PressedImage.enabled = false;
		if (InactiveImage != null)
			InactiveImage.enabled = false;
	}

	void OnClick()
	{
		if (enabled && !DisableInput && SendClick && !AutoFade.Fading && !PaymentManager.IsActive())
		{
			PlayClickSound();

			if (!SendWithFade)
				SendMessageWithoutFade(Method, gameObject);
			else
				StartCoroutine(SendMessageWithFade(gameObject));
		}
	}
	
	void OnPress(bool isDown)
	{
		// A release is let through even when input is blocked if a press was sent earlier, so the
		// receiver never stays stuck in the down state.
		if ((enabled && !DisableInput && SendPress && !AutoFade.Fading && !PaymentManager.IsActive()) || (_IsDown && !isDown))
		{
			_IsDown = isDown;
			
			if (!isDown) PlayClickSound();
			
			if (!SendWithFade)
				SendMessageWithoutFade(Method, isDown);
			else
				StartCoroutine(SendMessageWithFade(isDown));
		}

		if (enabled && !DisableInput && PressedImage != null)
			PressedImage.enabled = AutoFade.Fading || PaymentManager.IsActive() ? false : isDown;
	}

	IEnumerator SendMessageWithFade(object parameter)
	{
		yield return StartCoroutine(AutoFade.FadeScreenProcess(FadeTime.x, FadeTime.y, FadeTime.z, FadeColor));
		SendMessageWithoutFade(Method, parameter);
	}

	void SendMessageWithoutFade(string methodName, object value)
	{
		Receiver.SendMessage(methodName, value);
		// The tutorial is notified after every forwarded click or press.
		if (Tutorial.Active) Tutorial.SendMessage(TutorialMessage.ButtonPress, null);
	}
	
	void PlayClickSound()
	{
		if (!NoClickSound) SoundManager.Instance.PlaySound("Sound/click");
	}
}
