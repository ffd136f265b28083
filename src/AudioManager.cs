using System.Collections;
using UnityEngine;

/// <summary>
/// Plays clips on the given GameObject. Each clip gets its own AudioSource, which is removed when
/// the clip ends; the host behaviour runs the wait, so the GameObject may be destroyed meanwhile.
/// </summary>
public class AudioManager
{
	private readonly GameObject _gameObject;
	private readonly MonoBehaviour _host;

	public AudioManager(GameObject gameObject, MonoBehaviour host)
	{
		_gameObject = gameObject;
		_host = host;
	}

	public void PlayAndDestroy(AudioClip clip, float volume)
	{
		if (clip == null || _gameObject == null)
			return;

		var audioSource = _gameObject.AddComponent<AudioSource>();
		audioSource.clip = clip;
		audioSource.volume = volume;
		audioSource.Play();

		_host.StartCoroutine(DestroyAfter(audioSource, clip.length));
	}

	private IEnumerator DestroyAfter(AudioSource audioSource, float seconds)
	{
		yield return new WaitForSeconds(seconds);

		if (audioSource != null)
			Object.Destroy(audioSource);
	}
}
