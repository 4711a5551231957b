/*
 * Exercises the 2D audio player with clips made in code. It checks that pooled sources are
 * parented under named groups, and covers group volume, mute, pause, per-clip replay intervals,
 * fades with a completion action and delayed plays. It also covers the sequence, weighed and
 * composite audio events. Every test starts through Boot, which registers an AudioClipsSettings
 * asset whose non-public entry list is filled by reflection, so only the beep has a play interval.
 */
using System.Collections.Generic;
using System.Reflection;
using Framework.Audio;
using UnityEngine;
using Xunit;

public class FrameworkAudioTests
{
    AudioClip _beep, _tune, _other;

    // One second of beep (replay interval 0.5 s from AudioClipsSettings), two of tune, one of other.
    void Boot()
    {
        FwTest.Boot(() => { }, () =>
        {
            _beep = AudioClip.Create("beep", 44100, 1, 44100, false);
            _tune = AudioClip.Create("tune", 88200, 1, 44100, false);
            _other = AudioClip.Create("other", 44100, 1, 44100, false);
            var settings = ScriptableObject.CreateInstance<AudioClipsSettings>();
            // The list is read out of the private field and filled in place, so the asset keeps
            // the same list object it was created with.
            var entries = (List<AudioClipSettingsEntry>)typeof(AudioClipsSettings).GetField("_entries", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(settings);
            entries.Add(new AudioClipSettingsEntry { clip = _beep, hasPlayInterval = true, playInterval = 0.5f });
            Host.RegisterAsset("Audio/ClipsSettings", settings);
        });
    }

    [Fact]
    public void SoundsAndMusicPlayThroughPooledSourcesInTheirGroups()
    {
        Boot();
        var sound = AudioPlayer2D.PlaySound(_beep, 0.5f);
        Assert.True(sound.Channel.isPlaying);
        Assert.Same(AudioPlayer2D.GetGroup("sound").transform, sound.transform.parent);

        AudioPlayer2D.GetGroup("sound").Volume = 0.5f;
        // The channel volume is the play volume times the group volume: 0.5 × 0.5 = 0.25, compared
        // to three decimals. Muting reads 0, and unmuting restores 0.25.
        Assert.Equal(0.25f, sound.Channel.volume, 3);
        AudioPlayer2D.Muted = true;
        Assert.Equal(0f, sound.Channel.volume);
        AudioPlayer2D.Muted = false;
        Assert.Equal(0.25f, sound.Channel.volume, 3);

        // The group's own pause outlasts the player's pause and resume.
        AudioPlayer2D.GetGroup("sound").Paused = true;
        AudioPlayer2D.Paused = true;
        AudioPlayer2D.Paused = false;
        Assert.True(sound.Paused);
        AudioPlayer2D.GetGroup("sound").Paused = false;

        // While the whole player is paused, the one-second beep does not run out: two seconds
        // later it is still paused and not playing.
        AudioPlayer2D.Paused = true;
        Host.Wait(2f);
        Assert.True(sound.Paused);
        Assert.False(sound.Channel.isPlaying);
        AudioPlayer2D.Paused = false;
        Assert.True(sound.Channel.isPlaying);
        // Once resumed, the beep finishes within 1.1 s. Its source goes back, inactive, under the
        // pool object, and is the one handed out for the music.
        Host.Wait(1.1f);
        Assert.False(sound.gameObject.activeSelf);
        Assert.Equal("_internal_pool_", sound.transform.parent.name);

        var music = AudioPlayer2D.PlayMusicInfinite(_tune);
        Assert.Same(sound, music);
        Assert.Same(AudioPlayer2D.GetGroup("music").transform, music.transform.parent);
        // Music started with PlayMusicInfinite is still playing after five seconds, well past the
        // tune's two-second length.
        Host.Wait(5f);
        Assert.True(music.Channel.isPlaying);
        AudioPlayer2D.Stop();
        Assert.False(music.Playing);
        Assert.False(music.gameObject.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void AClipWaitsItsReplayIntervalAndAFadeEndsWithItsAction()
    {
        Boot();
        Assert.NotNull(AudioPlayer2D.PlaySound(_beep));
        // Inside the beep's 0.5 s interval a second PlaySound returns null unless
        // ignorePlayInterval is set. After 0.6 s the interval has passed.
        Assert.Null(AudioPlayer2D.PlaySound(_beep));
        Assert.NotNull(AudioPlayer2D.PlaySound(_beep, ignorePlayInterval: true));
        Host.Wait(0.6f);
        Assert.NotNull(AudioPlayer2D.PlaySound(_beep));

        var music = AudioPlayer2D.PlayMusic(_tune);
        // The group fades from 1 to 0 over 0.5 s and then pauses. At 0.3 s the volume lies between
        // the ends; by 0.6 s the music is paused at volume 0.
        AudioPlayer2D.GetGroup("music").Fade(0.5f, 1f, 0f, AudioFadeEffectComlpeteAction.PAUSE);
        Host.Wait(0.3f);
        Assert.InRange(music.Channel.volume, 0.1f, 0.7f);
        Host.Wait(0.3f);
        Assert.True(music.Paused);
        Assert.Equal(0f, music.Volume);

        music.Paused = false;
        // This fade lasts 0.2 s and ends with STOP, so 0.3 s later the music no longer plays.
        music.Fade(0.2f, AudioFadeEffectVolume.CURRENT_VOLUME, 1f, AudioFadeEffectComlpeteAction.STOP);
        Host.Wait(0.3f);
        Assert.False(music.Playing);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void StopCancelsADelayedPlayAndAPausedSourceTakesANewPitch()
    {
        Boot();
        var delayed = AudioPlayer2D.PlaySound(_beep, delaySeconds: 0.5f);
        delayed.Stop();
        Host.Wait(0.6f);
        Assert.False(delayed.Channel.isPlaying);
        // A source stopped before its 0.5 s delay never starts. It is handed out again for the
        // delayed music, and the player-wide Stop cancels that delay as well.
        Assert.Same(delayed, AudioPlayer2D.PlayMusic(_tune, delaySeconds: 0.5f));
        AudioPlayer2D.Stop();
        Host.Wait(0.6f);
        Assert.False(delayed.Channel.isPlaying);

        // A source handed back by DisposeToPool is pooled once, so two new sounds get two sources.
        AudioPlayer2D.PlaySound(_other).DisposeToPool();
        Assert.NotSame(AudioPlayer2D.PlaySound(_tune), AudioPlayer2D.PlaySound(_other, ignorePlayInterval: true));

        var sound = AudioPlayer2D.PlaySound(_tune, ignorePlayInterval: true);
        Host.Wait(0.5f);
        sound.Paused = true;
        // The tune is two seconds long. After 0.5 s at pitch 1, 1.5 s of clip remain; at pitch 2
        // that takes 0.75 s, so the sound has ended within the next second. That only works if the
        // pitch set while paused is applied, and if the three paused seconds use none of the clip.
        sound.Pitch = 2f;
        Host.Wait(3f);
        Assert.True(sound.Paused);
        sound.Paused = false;
        Host.Wait(1f);
        Assert.False(sound.Playing);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void AudioEventsPickTheirClipsAndPlayIn2DAnd3D()
    {
        Boot();
        var seq = ScriptableObject.CreateInstance<SequenceAudioEvent>();
        seq.clips.AddRange(new[] { _beep, _tune, _other });
        // With playRandomly off, the clips play in turn. The first Play gives tune, then other,
        // then beep, so the order begins at the second entry and wraps.
        seq.playRandomly = false;
        seq.audioGroup = "fx";
        var weighed = ScriptableObject.CreateInstance<WeighedSequenceAudioEvent>();
        // Weights of 0 and 1 make other the pick in both plays below, through the composite event
        // whose only entry is this weighed event.
        weighed.clips.Add(new WeighedSequenceAudioEvent.WeighedItem { clip = _tune, weight = 0 });
        weighed.clips.Add(new WeighedSequenceAudioEvent.WeighedItem { clip = _other, weight = 1, maxRandomLoopsCount = 1 });
        var composite = ScriptableObject.CreateInstance<CompositeAudioEvent>();
        composite.Entries = new[] { new CompositeAudioEvent.CompositeEntry { Event = weighed, Weight = 1 } };

        var played = new List<string>();
        var s = seq.Play();
        played.Add(s.Clip.name);
        Assert.Same(AudioPlayer2D.GetGroup("fx").transform, s.transform.parent);
        played.Add(seq.Play().Clip.name);
        played.Add(seq.Play().Clip.name);
        Assert.Equal(new[] { "tune", "other", "beep" }, played);

        Host.Frame();
        var target = new GameObject("Target").transform;
        // Play3D parents the source under the target with a spatial blend of 1. The plain Play
        // afterwards gives a source with a blend of 0.
        var s3 = composite.Play3D(target);
        Assert.Equal("other", s3.Clip.name);
        Assert.Same(target, s3.transform.parent);
        Assert.Equal(1f, s3.Channel.spatialBlend);
        Host.Frame();
        var s2 = composite.Play();
        Assert.Equal("other", s2.Clip.name);
        Assert.Equal(0f, s2.Channel.spatialBlend);
        Assert.True(s2.Channel.isPlaying);

        // This seed's first roll is the top of the range, where the subtractions round past the last weight.
        var rounded = ScriptableObject.CreateInstance<WeighedSequenceAudioEvent>();
        rounded.clips.Add(new WeighedSequenceAudioEvent.WeighedItem { clip = _beep, weight = 0.1f });
        rounded.clips.Add(new WeighedSequenceAudioEvent.WeighedItem { clip = _tune, weight = 0.2f });
        Random.InitState(24917099);
        Assert.Equal(1f, Random.value);
        Random.InitState(24917099);
        // With weights 0.1 and 0.2 and a roll of 1, the event still returns the last item, tune,
        // rather than nothing.
        Assert.Equal("tune", rounded.Play().Clip.name);
        Assert.Empty(Host.Exceptions);
    }
}
