/*
 * Defines the data model for conversion profiles, which are read from XML whose root holds
 * channel, codec and format lists. Video and audio settings are kept as raw string attributes.
 * Audio and subtitle selections also use shared Empty and New sentinel instances, and their
 * ToString returns a localized label for those cases. The copy constructors give each copy its own
 * fields.
 */
using System;
using System.Xml.Serialization;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.VideoConverter.Resources;

namespace Zenvitor.VideoConverter.Model
{
	enum TaskState
	{
		Validating,
		Invalid,
		Valid,
		Waiting,
		Converting,
		ConvertSuspend,
		ConvertSuccessful,
		ConvertFailed
	}

	[XmlRoot("FormatCodecProfile")]
	public class XmlProfiles
	{
		[XmlArray("Channels"), XmlArrayItem("Channel")]
		public ChannelInfo[] Channels;

		[XmlArray("Codecs"), XmlArrayItem("Codec")]
		public CodecInfo[] Codecs;

		/// <summary>
		/// Unlike Channels and Codecs, profiles are not wrapped in a container element: each Format
		/// element directly under the root becomes one entry.
		/// </summary>
		[XmlElement("Format")]
		public Profile[] Profiles;
	}

	[Serializable]
	public class ProfileVideo
	{
		[XmlAttribute]
		public string Codec;

		[XmlAttribute]
		public string Height;

		[XmlAttribute]
		public string Width;

		[XmlAttribute]
		public string FrameRate;

		[XmlAttribute]
		public string BitRate;

		[XmlAttribute]
		public string FrameSize;

		public ProfileVideo()
		{
		}

		public ProfileVideo(ProfileVideo other)
		{
			// A null source leaves every field null, the same as the parameterless constructor.
			if (other == null) return;

			Codec = other.Codec;
			Height = other.Height;
			Width = other.Width;
			FrameRate = other.FrameRate;
			BitRate = other.BitRate;
			FrameSize = other.FrameSize;
		}
	}

	[Serializable]
	public class ProfileAudio
	{
		public ProfileAudio()
		{
		}

		public ProfileAudio(ProfileAudio other)
		{
			if (other == null) return;

			Codec = other.Codec;
			Channels = other.Channels;
			SampleRate = other.SampleRate;
			BitRate = other.BitRate;
			IsNew = other.IsNew;
			// Creates a new ExternalAudioInfo from the source's, so the copy does not share that
			// object.
			AudioInfo = other.AudioInfo == null ? null : new ExternalAudioInfo(other.AudioInfo);
			StreamInfos = other.StreamInfos.DeepClone();
		}

		public ProfileAudio(ExternalAudioInfo audioInfo)
		{
			AudioInfo = audioInfo;
		}

		[XmlIgnore]
		public static readonly ProfileAudio Empty = new ProfileAudio();

		[XmlIgnore]
		public static readonly ProfileAudio New = new ProfileAudio { IsNew = true };

		[XmlAttribute]
		public string Codec;

		[XmlAttribute]
		public string Channels;

		[XmlAttribute]
		public string SampleRate;

		[XmlAttribute]
		public string BitRate;

		[XmlIgnore]
		public ExternalAudioInfo AudioInfo { get; private set; }

		[XmlIgnore]
		public bool IsNew { get; private set; }

		[XmlIgnore]
		public bool IsEmpty
		{
			// True only when nothing is set. Empty qualifies, but New does not because IsNew is
			// true.
			get { return !IsNew && AudioInfo == null && string.IsNullOrEmpty(Codec) && string.IsNullOrEmpty(Channels) && string.IsNullOrEmpty(SampleRate) && string.IsNullOrEmpty(BitRate) && (StreamInfos == null || StreamInfos.Length == 0); }
		}

		[XmlIgnore]
		[CLSCompliant(false)]
		public StreamInfo[] StreamInfos;

		public override string ToString()
		{
			// Checks run in this order: empty, then new, then AudioInfo, then the formatted
			// fields. For Codec "aac", BitRate "128" and SampleRate "44100", the result starts
			// "aac, 128 Kbps, 44100 Hz, ".
			if (IsEmpty) return Languages.Get("none");
			if (IsNew) return Languages.Get("add_audio") + "...";
			if (AudioInfo != null) return AudioInfo.ToString();
			return string.Format("{0}, {1} Kbps, {2} Hz, {3}", Codec, BitRate, SampleRate, new DisplayString(Channels));
		}
	}

	[Serializable]
	public class ProfileSubtitle
	{
		public static readonly ProfileSubtitle Empty = new ProfileSubtitle(null);
		public static readonly ProfileSubtitle New = new ProfileSubtitle(null) { IsNew = true };

		public ProfileSubtitle(SubtitleInfo subInfo = null)
		{
			SubInfo = subInfo;
		}

		public SubtitleInfo SubInfo { get; private set; }

		public bool IsNew { get; private set; }

		public bool IsEmpty
		{
			// Unlike audio, no codec strings take part here.
			get { return !IsNew && SubInfo == null && (StreamInfos == null || StreamInfos.Length == 0); }
		}

		[CLSCompliant(false)]
		public StreamInfo[] StreamInfos;

		public override string ToString()
		{
			if (IsEmpty) return Languages.Get("none");
			if (IsNew) return Languages.Get("add_subtitle") + "...";
			if (SubInfo != null) return SubInfo.ToString();
			// Reached only when StreamInfos has entries but SubInfo is null. It returns the
			// default object text.
			return base.ToString();
		}
	}

	[Serializable]
	public class CodecInfo
	{
		[XmlAttribute]
		public string Name;

		[XmlAttribute]
		public string Type;

		[XmlAttribute]
		public string FK;

		[XmlText]
		public string Value;

		/// <summary>
		/// Being static and XmlIgnore, this list is never filled by deserialization and is not tied
		/// to any one instance.
		/// </summary>
		[XmlIgnore]
		public static CodecInfo[] Codecs;
	}

	[Serializable]
	public class ChannelInfo
	{
		[XmlAttribute]
		public string Name;

		[XmlText]
		public string Value;

		[XmlIgnore]
		public static ChannelInfo[] Channels;
	}
}
