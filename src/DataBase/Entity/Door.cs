/*
 * Plays a door's open and close animations and keeps Opened in step with them. Open turns the
 * camera toward the door first.
 */
using UnityEngine;
using System.Collections;

public class Door : Entity
{
	public bool Opened;

	void Start()
	{
		if (Opened)
		{
			Animation animation = GetComponentInChildren<Animation>();
			animation["open"].wrapMode = WrapMode.ClampForever;
			animation.Play("open");
			// Jumping to the end of the clip makes a door that starts opened appear fully open at
			// once.
			animation["open"].normalizedTime = 1;
		}
	}

	public void Open()
	{
		if (!Opened)
			StartCoroutine(OpenProcess());
	}

	IEnumerator OpenProcess()
	{
		CameraControl.Instance.LookTo(transform, 10, 3);
		yield return new WaitForSeconds(1);
		// Opened only becomes true after the one-second camera delay.
		Opened = true;
		Animation animation = GetComponentInChildren<Animation>();
		animation["open"].wrapMode = WrapMode.ClampForever;
		animation.Play("open");
	}
	
	public void Close()
	{
		if (Opened)
		{
			Opened = false;
			Animation animation = GetComponentInChildren<Animation>();
			animation["close"].wrapMode = WrapMode.Once;
			animation.Play("close");
			animation.PlayQueued("idle");
		}
	}
}
