/*
 * Plays named clips from the "sound" asset bundle on channels built from mixer groups matching
 * "Layer_". Setup waits for the asset bundle controller, then loads the mixer, maps each group to
 * a channel key and restores the saved global volume. Each Play call creates a new AudioSource
 * child on its channel. Update destroys sources that have stopped and sets the pitch of playing
 * ones from the time scale.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Audio;
using BrareLix.Controller;
using BrareLix.Error;
using System;
using BrareLix.Core;

public class SoundController : SingletonMonoBehaviour<SoundController> 
{
	private Dictionary<string, List<AudioSource>> _channels;
	private Dictionary<string, AudioMixerGroup> _groups;
	private AssetBundleController _assetBundleController;
	private AudioMixer _mixer;
	
	protected override void Awake()
	{
		base.Awake();

		toDestroy = new List<AudioSource>();

		_assetBundleController = GameController.Instance.AssetBundleController;
		// If bundles are not ready, init runs later from OnInit. Until then _channels stays null,
		// and Update returns early.
		if(!_assetBundleController.IsInitialized)
		{
			_assetBundleController.OnInit += init;
		}else
		{
			init(null);
		}
	}

	private void init(InitializationControllerListener pSender)
	{
		_assetBundleController.OnInit -= init;
		if(_mixer == null)
		{
			_mixer = _assetBundleController.GetAssetInBundle<AudioMixer>("sound", "Mixer");
			if(_mixer == null)
			{
				throw new AssetNotFoundException("sound", "Mixer");
			}
		}

		_channels = new Dictionary<string, List<AudioSource>>();
		_groups = new Dictionary<string, AudioMixerGroup>();
		
		AudioMixerGroup[] groups = _mixer.FindMatchingGroups("Layer_");
		if(groups != null && groups.Length > 0)
		{
			foreach(AudioMixerGroup group in groups)
			{
				// Strips the first six characters, the length of "Layer_". For example,
				// "Layer_Music" becomes the key "Music". A duplicate key makes Dictionary.Add
				// throw.
				string key = group.name.Remove(0, 6);
				_channels.Add(key, new List<AudioSource>());
				_groups.Add(key, group);
			}	
		}
		
		if(PlayerPrefs.HasKey("volume"))
		{
			AudioListener.volume = PlayerPrefs.GetFloat("volume");
		}else
		{
			AudioListener.volume = 1.0f;
		}
	}
	
	/// <summary>
	/// An unknown channel returns null. The exception this causes in playSound_Internal is what
	/// Play's general catch reports as a missing layer.
	/// </summary>
	private AudioSource initAndAddAudioSource(string pChannelName)
	{
		AudioMixerGroup group;
		List<AudioSource> channel;
		if(_groups.TryGetValue(pChannelName, out group) && _channels.TryGetValue(pChannelName, out channel))
		{		
			GameObject temporaryAudioHost = new GameObject(pChannelName+"Source", new Type[]{typeof(AudioSource)});
			AudioSource audioSource = temporaryAudioHost.GetComponent<AudioSource>();
			audioSource.outputAudioMixerGroup = group;
			audioSource.transform.SetParent(transform);
			audioSource.transform.localPosition = Vector3.zero;
			audioSource.rolloffMode = AudioRolloffMode.Linear;
			audioSource.minDistance = 100;
			audioSource.maxDistance = 150;
			
			// Music sources loop, so Update never removes them until Stop halts them.
			if(pChannelName == "Music")
			{
				audioSource.loop = true;
			}else
			{
				audioSource.loop = false;
			}
			
			channel.Add(audioSource);
			
			return audioSource;
		}
		return null;
	}
	
	public void Play(string pSoundId, string pChannelName)
	{
		try
		{
			playSound_Internal(pSoundId, pChannelName);
		}
		catch(AssetNotFoundException e)
		{
			CustomDebug.LogWarning(e.Message);
		}
		catch
		{
			CustomDebug.LogWarningFormat("The source layer '{0}' does not exist! '{1}' won't be played", pChannelName, pSoundId);
		}
	}

	public void Stop(string pChannelName)
	{
		try
		{
			if(_channels.ContainsKey(pChannelName))
			{
				// Stopped sources stay in the list until the next Update removes and destroys
				// them.
				for(int i =0; i < _channels[pChannelName].Count; i++)
				{
					AudioSource audio = _channels[pChannelName][i];
					
					audio.Stop();
				}
			}
		}
		catch(AssetNotFoundException e)
		{
			CustomDebug.LogWarning(e.Message);
		}
		catch
		{
			CustomDebug.LogWarningFormat("The source layer '{0}' does not exist!", pChannelName);
		}
	}
	
	public bool IsMuted
	{
		get
		{
			// True only when the listener volume is exactly 0, as Mute sets.
			return AudioListener.volume == 0;
		}
	}
	
	public void Mute()
	{
		AudioListener.volume = 0;
		PlayerPrefs.SetFloat("volume", 0f);
	}
	
	public void DeMute()
	{
		AudioListener.volume = 1;
		PlayerPrefs.SetFloat("volume", 1f);
	}
	
	private void playSound_Internal(string pSoundId, string pChannelName)
	{
		AudioSource audioSource = initAndAddAudioSource(pChannelName);
		// The source is already in its channel when the clip lookup fails. Since it never plays,
		// the next Update destroys it.
		audioSource.clip = _assetBundleController.GetAssetInBundle<AudioClip>("sound", pSoundId);
		if(audioSource.clip != null)
		{
			audioSource.Play();
		}
		else
		{
			throw new AssetNotFoundException("sound", pSoundId);
		}
	}
	
	/// <summary>
	/// Reused every frame and cleared at the start of each Update.
	/// </summary>
	private List<AudioSource> toDestroy = new List<AudioSource>();
	protected void Update()
	{
		if(_channels == null)
		{
			return;
		}
		toDestroy.Clear();
		var enumerator = _channels.GetEnumerator();
		while(enumerator.MoveNext())
		{
			var pair = enumerator.Current;
			// Walks backwards so that RemoveAt does not shift the elements still to be visited.
			for (int i = pair.Value.Count; i > 0 ; i--)
			{
				AudioSource audioSource = pair.Value[i - 1];
				if(!audioSource.isPlaying)
				{
					toDestroy.Add(audioSource);
					pair.Value.RemoveAt(i - 1);
				}else
				{
					// Sets the pitch each frame from TimedGameObject.GetTimeScale(true).
					audioSource.pitch = TimedGameObject.GetTimeScale(true);
				}
			}
		}
		// Destroyed only after the loop ends, so the channel lists are not touched while they are
		// being enumerated.
		toDestroy.ForEach((audio) =>
		{
			Destroy(audio.gameObject);
		});
	}
}
