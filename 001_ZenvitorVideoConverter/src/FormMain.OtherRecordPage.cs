/*
 * Builds the recording page of the main form by registering a completion callback with
 * RecordProcessor and attaching context menus for audio input, capture size and output format.
 * When a recording finishes, the callback finds the matching rows in RecordFiles by full path,
 * copies the size and duration into them, and then persists the whole list through VidoeFileMgr.
 * The audio, size and format menus read and write RecorderConfig, which is the state they share
 * with the recorder. The audio menu also enables or disables its entries from the devices
 * RecordEnv reports, and resets a saved choice whose device is missing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using Zenvitor.Common;
using Zenvitor.Common.Win32.RecentMedia;
using Zenvitor.Common.Win32.Theme;
using Zenvitor.Common.Win32.Theme.Extension;
using Zenvitor.Infrastructure.Event;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.Language.Extension;
using Zenvitor.Infrastructure.Network;
using Zenvitor.Infrastructure.Notification;
using Zenvitor.MediaConverter;
using Zenvitor.Utils.FileFormat;
using Zenvitor.Utils.Record;
using Zenvitor.VideoConverter.API;
using Zenvitor.VideoConverter.Conversion;
using Zenvitor.VideoConverter.Extension;
using Zenvitor.VideoConverter.Model;
using Zenvitor.VideoConverter.Properties;
using Zenvitor.VideoConverter.WControl;
using System.Diagnostics.CodeAnalysis;
using Zenvitor.Common.Config;
using Zenvitor.CommUtilities;
using Zenvitor.Infrastructure.Threading;
using System.Security.Cryptography;
using Zenvitor.Net.Video;
using log4net;
using Microsoft.VisualBasic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zenvitor.VideoConverter.Component.Crypt.Helpers;
using Zenvitor.Net.Video.Spider;
using Zenvitor.Common.Net;
using Zenvitor.Infrastructure.IO;
using Zenvitor.Utils;
using Zenvitor.VideoConverter.ToolKit;
using Zenvitor.Infrastructure.Extension3;
using Zenvitor.Common.Extension.RecentThumbnail;
using Zenvitor.ScreenRecorder;
using Zenvitor.Media;
using Zenvitor.Play;
using Zenvitor.Media.FFMpeg;
using Zenvitor.Media.FFMpeg.Helpers;

namespace Zenvitor.VideoConverter
{
	internal partial class FormMain : WFormPlayerBase
	{
		/// <summary>
		/// Shared static logger; the completion callback writes its error messages here.
		/// </summary>
		private static ILog AnotarLogger = LogManager.GetLogger("Zenvitor.VideoConverter.FormMain");

		/// <summary>
		/// Registers the completion callback first and then builds the record menu and the three
		/// option menus, so all menus are ready by the time this method returns.
		/// </summary>
		private void CreatePageMainFormRecord()
		{
			// A null MediaInfo is ignored: nothing is updated, saved or logged.
			RecordProcessor.SetOnRecCompleted(delegate(Zenvitor.Utils.Record.MediaInfo mi)
			{
				if (mi != null)
				{
					RecordAVFile @file = new RecordAVFile(mi.FileName);
					// An empty file name skips both the row update and the save, and the error log
					// below is written instead.
					if (!string.IsNullOrEmpty(file.FileName))
					{
						file.Size = mi.SizeString;
						file.Duration = mi.DurationString;
						file.CanOperate = true;
						try
						{
							// The record drop-down is re-enabled only when no other recording is
							// still running.
							if (!RecordProcessor.IsRecording)
							{
								this._dropDownRecord.Enabled = true;
							}
							// Rows are matched by an ordinal, case-sensitive comparison of
							// FullPath, and every matching row is updated, so duplicate rows for
							// one path all get the new values.
							RecordFiles.Where(delegate(VideoRecordFile recordFile)
							{
								return string.Equals(file.FullPath, recordFile.Data.FullPath);  
							}).ForEach(delegate(VideoRecordFile recordFile)
							{
								recordFile.Data.Size = file.Size;
								recordFile.Data.Duration = file.Duration;
								recordFile.Data.CanOperate = file.CanOperate;
								// Update is called only after Size, Duration and CanOperate have
								// all been copied into the row's data.
								recordFile.Update();
							});

							
						}
						catch (Exception exception)
						{
							// A failure while updating rows is logged and does not stop the save
							// that follows.
							AnotarLogger.ErrorFormat("Method: 'Control CreatePageMainFormRecord()'. {0}, {1}, {2}", new object[]
							{
								"FormMain",
								"Event.OnRecCompleted",
								string.Format("Error in updating file after completed, {0}.", exception.Message)
							});
						}

						// The save runs even if the update above threw, and it writes the data of
						// every row, not only the file that just finished.
						VidoeFileMgr.SaveFileInfo(RecordFiles.Select(delegate(VideoRecordFile recordFile)
						{  
							return recordFile.Data;
						}).ToList<RecordAVFile>());
						return;
					}
					AnotarLogger.ErrorFormat("Method: 'Control CreatePageMainFormRecord()'. {0}, {1}, {2}", new object[]
					{
						"FormMain",
						"Event.OnRecCompleted",
						"OnRecCompleted got wrong file name, full path is empty."
					});
				}
			});
			this.CreateRecordMenu();
			this.InitAudioInputMenu();
			this.InitSizeList();
			this.InitFormatList();
		}

		/// <summary>
		/// Items are indexed as 0 a disabled caption, 1 None, 2 System, 3 Microphone and 4 Both.
		/// menuItemNone is captured by the click handlers but assigned only after they are
		/// attached, so the handlers read it at click time.
		/// </summary>
		private void InitAudioInputMenu()
		{
			ToolStripMenuItem menuItemNone = null;
			MyContextMenuStrip menu = new MyContextMenuStrip();
			ToolStripMenuItem[] items = new ToolStripMenuItem[]
			{
				new ToolStripMenuItem(Zenvitor.VideoConverter.Properties.Resources.PleaseSelectAudioCaption)
				{
					// The caption is disabled and has no Tag; a null Tag is treated as None
					// wherever the tag is read below.
					Enabled = false,
					Image = RecorderResource.eb_no_audio
				},
				new ToolStripMenuItem
				{
					Tag = new enumAudioInput?(enumAudioInput.None),
					Text = RecordResource.MENUITEM_TEXT_NONE,
					Image = RecorderResource.eb_no_audio,
					Checked = true
				},
				new ToolStripMenuItem
				{
					Tag = new enumAudioInput?(enumAudioInput.System),
					Text = RecordResource.MENUITEM_TEXT_SYSTEM,
					Image = RecorderResource.icon_speaker,
					ToolTipText = string.Format(RecordResource.MENUITEM_TOOLTIP_RECORD, (!RecordEnv.HasPlaybackDevice) ? RecordResource.MENUITEM_TOOLTIP_NOSYSTEMDEVICE : string.Empty)
				},
				new ToolStripMenuItem
				{
					Tag = new enumAudioInput?(enumAudioInput.Microphone),
					Text = RecordResource.MENUITEM_TEXT_MIC,
					Image = RecorderResource.icon_mic,
					ToolTipText = string.Format(RecordResource.MENUITEM_TOOLTIP_RECORD, (!RecordEnv.HasRecordingDevice) ? RecordResource.MENUITEM_TOOLTIP_NOMIC : string.Empty)
				},
				new ToolStripMenuItem
				{
					Tag = new enumAudioInput?(enumAudioInput.Both),
					Text = RecordResource.MENUITEM_TEXT_BOTH,
					Image = RecorderResource.icon_speaker_and_mic,
					ToolTipText = string.Format(RecordResource.MENUITEM_TOOLTIP_RECORD, (!RecordEnv.HasPlaybackDevice && !RecordEnv.HasRecordingDevice) ? RecordResource.MENUITEM_TOOLTIP_NODEVICE : ((!RecordEnv.HasPlaybackDevice && RecordEnv.HasRecordingDevice) ? RecordResource.MENUITEM_TOOLTIP_MIX_NOSPEAKER : ((RecordEnv.HasPlaybackDevice && !RecordEnv.HasRecordingDevice) ? RecordResource.MENUITEM_TOOLTIP_MIX_NOMIC : string.Empty)))
				}
			};
			ToolStripItem[] toolStripItemArray = items;
			for (int i = 0; i < toolStripItemArray.Length; i++)
			{
				ToolStripItem menuItem = toolStripItemArray[i];
				// Each click first raises Event.CloseMyContextMenu and then reads the item's Tag
				// as a nullable enumAudioInput to decide what to do.
				menuItem.Click += delegate(object sender, EventArgs e)
				{
					Zenvitor.VideoConverter.API.EventDispatch.TriggerEvent<EventParam>("Event.CloseMyContextMenu", this, new EventParam());
					ToolStripMenuItem ctrl = sender as ToolStripMenuItem;
					if (ctrl != null)
					{
						Nullable<enumAudioInput> tag = ctrl.Tag as Nullable<enumAudioInput>;
						enumAudioInput inputInfo = (tag != null) ? tag.GetValueOrDefault() : enumAudioInput.None;
						// Picking None writes None to the config, unchecks every item in the array
						// and then checks only the clicked one.
						if (inputInfo != enumAudioInput.None)
						{
							if (inputInfo != enumAudioInput.System)
							{
								if (inputInfo != enumAudioInput.Microphone)
								{
									if (inputInfo != enumAudioInput.Both)
									{
										return;
									}
								}
								else
								{
									// Microphone is toggled only when RecordEnv lists it as an
									// available input; otherwise the click has no further effect.
									if (!RecordEnv.AudioInputs.Contains(enumAudioInput.Microphone.ToString()))
									{
										return;
									}
									// Unchecking resets the config to None only if it still holds
									// Microphone. Checking writes Microphone and unchecks None,
									// but other checked items stay as they are. The config keeps a
									// single value, which is the last one chosen.
									if (ctrl.Checked)
									{
										ctrl.Checked = false;
										enumAudioInput none2 = enumAudioInput.None;
										if (RecorderConfig.RecAudioInput != enumAudioInput.Microphone.ToString())
										{
											return;
										}
										none2 = enumAudioInput.None;
										RecorderConfig.RecAudioInput = none2.ToString();
										if (menuItemNone != null)
										{
											menuItemNone.Checked = true;
											return;
										}
									}
									else
									{
										ctrl.Checked = true;
										enumAudioInput microphone2 = enumAudioInput.Microphone;
										RecorderConfig.RecAudioInput = microphone2.ToString();
										if (menuItemNone != null)
										{
											menuItemNone.Checked = false;
											return;
										}
									}
								}
							}
							else
							{
								// System follows the same toggle rules as Microphone. For example,
								// if the config is System and the user unchecks System, the config
								// becomes None and the None item is checked again.
								if (!RecordEnv.AudioInputs.Contains(enumAudioInput.System.ToString()))
								{
									return;
								}
								if (ctrl.Checked)
								{
									ctrl.Checked = false;
									enumAudioInput none3 = enumAudioInput.None;
									if (RecorderConfig.RecAudioInput != enumAudioInput.System.ToString())
									{
										return;
									}
									none3 = enumAudioInput.None;
									RecorderConfig.RecAudioInput = none3.ToString();
									if (menuItemNone != null)
									{
										menuItemNone.Checked = true;
										return;
									}
								}
								else
								{
									ctrl.Checked = true;
									enumAudioInput system2 = enumAudioInput.System;
									RecorderConfig.RecAudioInput = system2.ToString();
									if (menuItemNone != null)
									{
										menuItemNone.Checked = false;
										return;
									}
								}
							}
						}
						else
						{
							enumAudioInput none4 = enumAudioInput.None;
							RecorderConfig.RecAudioInput = none4.ToString();
							toolStripItemArray = items;
							for (int i2 = 0; i2 < toolStripItemArray.Length; i2++)
							{
								ToolStripItem item2 = toolStripItemArray[i2];
								ToolStripMenuItem menuItem2 = item2 as ToolStripMenuItem;
								if (menuItem2 != null)
								{
									menuItem2.Checked = false;
								}
							}
							ctrl.Checked = true;
						}
					}
				};
			}
			toolStripItemArray = items;
			for (int j = 0; j < toolStripItemArray.Length; j++)
			{
				ToolStripItem updateItem = toolStripItemArray[j];
				menu.Items.Add(updateItem);
			}
			menu.Renderer.Alpha = 210;
			this._ipbAudioInput.ContextMenuStrip = menu;
			((MyContextMenuStrip)this._ipbAudioInput.ContextMenuStrip).EnableHover = false;
			// The None item is the second array entry. It is the one the handlers and the loop
			// below check when a choice falls back to None.
			menuItemNone = items[1];
			ToolStripMenuItem menu_item = null;
			toolStripItemArray = items;
			// Each item is enabled only if its device exists and RecordEnv lists it. If the saved
			// choice's item ends up disabled, that choice is dropped. For example, on a machine
			// with no recording device and a saved value of Microphone, the Microphone item is
			// disabled, the config becomes None and None is checked.
			for (int k = 0; k < toolStripItemArray.Length; k++)
			{
				ToolStripItem item = toolStripItemArray[k];
				menu_item = (item as ToolStripMenuItem);
				if (menu_item != null)
				{
					ToolStripMenuItem menuItem = menu_item;
					Nullable<enumAudioInput> tag = menuItem.Tag as Nullable<enumAudioInput>;
					enumAudioInput default_item = (tag != null) ? tag.GetValueOrDefault() : enumAudioInput.None;
					switch (default_item)
					{
					case enumAudioInput.None:
						menuItem.Enabled = RecordEnv.AudioInputs.Contains(enumAudioInput.None.ToString());
						continue;
					case enumAudioInput.System:
						// System needs a playback device. Microphone needs a recording device.
						// Both needs a playback device and a recording device.
						menuItem.Enabled = (RecordEnv.HasPlaybackDevice && RecordEnv.AudioInputs.Contains(enumAudioInput.System.ToString()));
						if (!menuItem.Enabled && RecorderConfig.RecAudioInput == enumAudioInput.System.ToString())
						{
							menuItem.Checked = false;
							default_item = enumAudioInput.None;
							RecorderConfig.RecAudioInput = default_item.ToString();
							if (menuItemNone != null)
							{
								menuItemNone.Checked = true;
								continue;
							}
							continue;
						}
						break;
					case enumAudioInput.Microphone:
						menuItem.Enabled = (RecordEnv.HasRecordingDevice && RecordEnv.AudioInputs.Contains(enumAudioInput.Microphone.ToString()));
						if (!menuItem.Enabled && RecorderConfig.RecAudioInput == enumAudioInput.Microphone.ToString())
						{
							menuItem.Checked = false;
							default_item = enumAudioInput.None;
							RecorderConfig.RecAudioInput = default_item.ToString();
							if (menuItemNone != null)
							{
								menuItemNone.Checked = true;
								continue;
							}
							continue;
						}
						break;
					case enumAudioInput.Both:
						menuItem.Enabled = (RecordEnv.HasPlaybackDevice && RecordEnv.HasRecordingDevice && RecordEnv.AudioInputs.Contains(enumAudioInput.Both.ToString()));
						if (!menuItem.Enabled && RecorderConfig.RecAudioInput == enumAudioInput.Both.ToString())
						{
							menuItem.Checked = false;
							default_item = enumAudioInput.None;
							RecorderConfig.RecAudioInput = default_item.ToString();
							if (menuItemNone != null)
							{
								menuItemNone.Checked = true;
								continue;
							}
							continue;
						}
						break;
					default:
						continue;
					}
				}
			}
		}

		private void InitSizeList()
		{
			// itemAdder adds one entry. Its click handler makes _IpbScreenSize user-defined,
			// stores the Size in its Tag and sets its title to the entry text. Every call in this
			// method passes a null tooltipText, so those entries get no size tooltip.
			AddItem2MenuStrip itemAdder = delegate(ToolStripDropDown dropDown, string text, Size size, ToolTipText tooltipText)
			{
				Action<ToolStripMenuItem> func = delegate(ToolStripMenuItem  item)
				{
					// The Size is kept in the item's Tag; the check-mark logic later compares
					// against this Tag.
					item.Tag = size;
					if (size != Size.Empty)
					{
						item.ImageAlign = ContentAlignment.BottomRight;
						// Each non-empty size gets one of two icons, chosen by whether
						// VideoSize.IsMatchEncoderSize accepts that size.
						item.Image = (VideoSize.IsMatchEncoderSize(size) ? RecorderResource.icon_gpu_accel : RecorderResource.icon_cpu_accel);
					}
					ToolStripMenuItem last = dropDown.Items.ConvertAs(delegate(ToolStripItem x)
					{
						return x as ToolStripMenuItem;
					}, (ToolStripMenuItem item1) => item1.Tag == null || (Size)item1.Tag == Size.Empty).LastOrDefault<ToolStripMenuItem>();
					// A separator is considered only when the new size is neither empty nor SizeHD
					// and the last blank, empty or HD entry is blank, empty or HD itself.
					if (last != null && size != Size.Empty && size != VideoSize.SizeHD)
					{
						if (last.Tag == null || (Size)last.Tag == Size.Empty || (Size)last.Tag == VideoSize.SizeHD)
						{
							ToolStripItem[] array = dropDown.Items.OfType<ToolStripItem>().ToArray<ToolStripItem>();
							for (int i = 0; i < array.Length; i++)
							{
								ToolStripItem item2 = array[i];
								// If the menu already has a separator, the delegate returns here
								// and skips the Add at its end. The item is still in the menu
								// because the Items.Add call that created it already placed it
								// there.
								if (item2 is ToolStripSeparator)
								{
									return;
								}
							}
							ToolStripSeparator separator = dropDown.Items.Add("-") as ToolStripSeparator;
							if (separator != null)
							{
								// The separator's Tag is Size.Empty so that Tag reads treat it
								// like the blank entries.
								separator.Tag = Size.Empty;
							}
						}
					}
						
					dropDown.Items.Add(item);
				};
				if (tooltipText != null)
				{
					func(dropDown.Items.Add(text, null, delegate(object s, EventArgs e)
					{
						this._IpbScreenSize.SizeType = ScreenSize.UserDefined;
						this._IpbScreenSize.Tag = size;
						this._IpbScreenSize.SetTitleAndTooltip(text, size.ConvertOmitZero<Size, string>((Size sz) => sz.Width + " x " + sz.Height), false);
					}, tooltipText) as ToolStripMenuItem);
				}
				else
				{
					func(dropDown.Items.Add(text, null, delegate(object s, EventArgs e)
					{
						this._IpbScreenSize.SizeType = ScreenSize.UserDefined;
						this._IpbScreenSize.Tag = size;
						this._IpbScreenSize.SetTitleAndTooltip(text, null, false);
					}) as ToolStripMenuItem);
				}
			};
			MyContextMenuStrip msSize = new MyContextMenuStrip();

			// The first entry has no Tag and only opens the size drop-down.
			var menuEntry = msSize.Items.Add(Zenvitor.VideoConverter.Properties.Resources.caption_screensize_menuitem_select, null, delegate(object s, EventArgs e)
			{
				this._IpbScreenSize.ShowDropDown();
			});
			// When the user-defined size control is clicked, each menu item is re-checked by
			// comparing its Tag with e.Param1. A missing Tag or a Param1 that is not a Size both
			// count as Size.Empty, so a non-Size Param1 checks the untagged first entry.
			this._IpbScreenSize.OnSizeType<EventParamClick>(ScreenSize.UserDefined, delegate(object s, EventParamClick e)
			{
				foreach (ToolStripMenuItem menuItem in msSize.Items.ConvertAs(delegate(ToolStripItem x)
				{
					return x as ToolStripMenuItem;
				}, (ToolStripMenuItem item1) => item1 != null).ToList<ToolStripMenuItem>())
				{
					menuItem.Checked = false;
					Size size;
					Size? tag = menuItem.Tag as Size?;
					Size? param = e.Param1 as Size?;
					if (param != null)
					{
						size = param.GetValueOrDefault();
					}
					else
					{
						size = Size.Empty;
					}
					if (((tag != null) ? tag.GetValueOrDefault() : Size.Empty) == size)
					{
						menuItem.Checked = true;
					}
				}
				// The drop-down opens only for a left click and only while the form is visible.
				if (this.IsVisible() && e.MouseButton == MouseButtons.Left)
				{
					this._IpbScreenSize.ShowDropDown();
				}
				
			});

			// Turns a scale factor into a percentage label. For example, 0.75 becomes "(75%)" and
			// 0.125 becomes "(13%)", because 12.5 rounds away from zero.
			Func<double, string> map = delegate(double scale) 
			{ 
				return string.Format("({0}%)", Math.Round(scale * 100.0, MidpointRounding.AwayFromZero)); 
			};

			// The list comes from VideoSize.RecommendSize for the configured system size. Each
			// label is width, " x ", height and the percentage with no space before it, for
			// example "1280 x 720(67%)" for a scale of 0.6667.
			using (IEnumerator<VideoSize> enumerator = VideoSize.RecommendSize(RecorderConfig.SystemSize).GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					VideoSize rec2 = enumerator.Current;
					itemAdder(msSize, string.Concat(new object[]
					{
						rec2.Size.Width,
						" x ",
						rec2.Size.Height,
						map(rec2.Scale)
					}), rec2.Size, null);
					// The entry just added is found again by its exact label text, and it receives
					// the auto-select tooltip. As a result, every recommended size carries that
					// tooltip.
					menuEntry = msSize.Items.OfType<ToolStripMenuItem>().LastOrDefault((s1 => s1.Text == (rec2.Size.Width + " x " + rec2.Size.Height) + map(rec2.Scale)));
					if (menuEntry != null)
					{
						menuEntry.ToolTipText = Zenvitor.VideoConverter.Properties.Resources.TIP_AUTOSELECT;
					}
				}
			}

			// One menu instance is shared by the size control and its backing control, so changes
			// to the check marks show on both.
			this._IpbScreenSize.ContextMenuStrip = (this._IpbScreenSizeBack.ContextMenuStrip = msSize);
		}

		private void InitFormatList()
		{
			MyContextMenuStrip msFormat = new MyContextMenuStrip();
			// The formats are offered in this fixed order; the chosen string is stored as-is in
			// RecorderConfig.OutputFormat.
			foreach (string format in new string[]
			{
				"asf",
				"avi",
				"flv",
				"rm",
				"mpg",
				"mp4",
				"mkv"
			})
			{
				// Each handler captures its own foreach variable, so every item writes its own
				// format. A click updates the label and the config but not the check marks.
				msFormat.Items.Add(format, null, delegate(object s, EventArgs e)
				{
					this._IpbFormat.Text = format;
					RecorderConfig.OutputFormat = format;
				});
			}
			// Only an item whose text exactly matches the saved format is checked, using a
			// case-sensitive comparison. If the saved value matches no item, nothing is checked.
			foreach (ToolStripMenuItem item in msFormat.Items.OfType<ToolStripMenuItem>().Where(delegate(ToolStripMenuItem menuItem)
			{
				return menuItem.Text == RecorderConfig.OutputFormat;
			}))
			{
				item.Checked = true;
			}
			this._IpbFormat.ContextMenuStrip = (this._IpbFormatBack.ContextMenuStrip = msFormat);
		}
	}
}
