using UnityEngine;

public class MusicController : MonoBehaviour 
{
	public AudioSource audioSource;
	public AudioClip[] musicList;
	private int index;
	
	// Use this for initialization
	void Start () 
	{
		// With int arguments the max is excluded, so this picks a valid starting clip.
		index = Random.Range(0, musicList.Length);
		audioSource.clip = musicList[index];
		audioSource.Play();
	}
	
	// Update is called once per frame
	void Update () 
	{
		//if the song is finished playing move to the next song
		if (!audioSource.isPlaying) 
		{
			// After the last clip, playback wraps to the first.
			index++;

			if (index >= musicList.Length) 
			{
				index = 0;
			}

			audioSource.clip = musicList[index];
			audioSource.Play();
		}
	}
}
