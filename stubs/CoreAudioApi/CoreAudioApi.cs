/*
 * Stand-in for the CoreAudioApi wrapper (not served by any package registry): only the types and
 * members the program calls, handing on to NAudio.CoreAudioApi.
 */
using System;

namespace CoreAudioApi
{
    public enum EDataFlow { eRender = 0, eCapture = 1, eAll = 2 }
    public enum ERole { eConsole = 0, eMultimedia = 1, eCommunications = 2 }
    public enum EDeviceState { DEVICE_STATE_ACTIVE = 1, DEVICE_STATE_DISABLED = 2, DEVICE_STATE_NOTPRESENT = 4, DEVICE_STATE_UNPLUGGED = 8 }

    public class AudioVolumeNotificationData
    {
        public readonly float MasterVolume;
        public readonly bool Muted;
        internal AudioVolumeNotificationData(float fMasterVolume, bool bMuted) { MasterVolume = fMasterVolume; Muted = bMuted; }
    }

    public delegate void AudioEndpointVolumeNotificationDelegate(AudioVolumeNotificationData data);

    public class AudioEndpointVolume
    {
        readonly NAudio.CoreAudioApi.AudioEndpointVolume vol;

        internal AudioEndpointVolume(NAudio.CoreAudioApi.AudioEndpointVolume vol)
        {
            this.vol = vol;
            vol.OnVolumeNotification += d => OnVolumeNotification?.Invoke(new AudioVolumeNotificationData(d.MasterVolume, d.Muted));
        }

        public float MasterVolumeLevelScalar
        {
            get { return vol.MasterVolumeLevelScalar; }
            set { vol.MasterVolumeLevelScalar = value; }
        }

        public event AudioEndpointVolumeNotificationDelegate OnVolumeNotification;
    }

    public class MMDevice
    {
        readonly NAudio.CoreAudioApi.MMDevice dev;
        AudioEndpointVolume volume;

        internal MMDevice(NAudio.CoreAudioApi.MMDevice dev) { this.dev = dev; }

        public string ID { get { return dev.ID; } }
        public string FriendlyName { get { return dev.FriendlyName; } }
        public AudioEndpointVolume AudioEndpointVolume { get { return volume ?? (volume = new AudioEndpointVolume(dev.AudioEndpointVolume)); } }
    }

    public class MMDeviceCollection
    {
        readonly NAudio.CoreAudioApi.MMDeviceCollection col;

        internal MMDeviceCollection(NAudio.CoreAudioApi.MMDeviceCollection col) { this.col = col; }

        public int Count { get { return col.Count; } }
        public MMDevice this[int index] { get { return new MMDevice(col[index]); } }
    }

    public class MMDeviceEnumerator
    {
        readonly NAudio.CoreAudioApi.MMDeviceEnumerator en = new NAudio.CoreAudioApi.MMDeviceEnumerator();

        public MMDeviceCollection EnumerateAudioEndPoints(EDataFlow dataFlow, EDeviceState dwStateMask)
        {
            return new MMDeviceCollection(en.EnumerateAudioEndPoints((NAudio.CoreAudioApi.DataFlow)dataFlow, (NAudio.CoreAudioApi.DeviceState)dwStateMask));
        }

        public MMDevice GetDefaultAudioEndpoint(EDataFlow dataFlow, ERole role)
        {
            return new MMDevice(en.GetDefaultAudioEndpoint((NAudio.CoreAudioApi.DataFlow)dataFlow, (NAudio.CoreAudioApi.Role)role));
        }

        public MMDevice GetDevice(string id)
        {
            return new MMDevice(en.GetDevice(id));
        }
    }
}
