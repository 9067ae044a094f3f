/*
 * When the form is shown, loads a batch of image files into a list view as thumbnails, gives each
 * one a transition effect drawn at random, then builds a conversion task and starts playback
 * before closing with OK. Three chained tasks carry the work: the first runs on the UI context and
 * suspends list view redraws; the second runs on the thread pool, decodes the files in parallel,
 * re-saves mismatched ones into the temp folder, and adds thumbnails and items through Invoke; the
 * third returns to the UI context, resumes drawing and hands over to the main form. Callers must
 * set the public properties before the form is shown.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Zenvitor.CommUtilities;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.SystemEx;
using Zenvitor.Media.FFMpeg;
using Zenvitor.VideoConverter.Controls.WControl;
using Zenvitor.VideoConverter.Model;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.IO;
using Button = System.Windows.Forms.Button;

namespace Zenvitor.VideoConverter.SubForm
{
    class FormWorkerMvLoading : WFormProgress
    {
        /// <summary>
        /// Effects still to be handed out in the current round; GetNextEffect refills it with a
        /// shuffled copy of Effects whenever it runs dry.
        /// </summary>
        private readonly ConcurrentQueue<dynamic> _effectsCache = new ConcurrentQueue<dynamic>();

        public ListView ListView { get; set; }
        /// <summary>
        /// Paths of the image files to load; if null or empty, nothing is loaded, but the
        /// conversion task is still generated.
        /// </summary>
        public String[] NewFiles { get; set; }
        /// <summary>
        /// Not shown in the list; it only passes through the task chain to GenerateConversionTask.
        /// </summary>
        public ListViewItem[] OldItems { get; set; }
        /// <summary>
        /// Each entry is read dynamically and must expose Key, which is cast to ImageEffect, and
        /// Name, which is used as a Lang key.
        /// </summary>
        public dynamic[] Effects { get; set; }
        /// <summary>
        /// Called with the list view as sender, after redraws resume.
        /// </summary>
        public EventHandler ActionRefreshListView { get; set; }
        public Func<ListViewItem[], bool, ConversionTask> GenerateConversionTask { get; set; }
        public FormMainMV FormMainMV { get; set; }
        public Size SuggestedSize { get; set; }

        /// <summary>
        /// Deals effects like a shuffled deck, so within a round each entry of Effects is handed
        /// out once before any repeats. With three effects the queue might be refilled as indices
        /// 2, 0, 1; the next three reads return those, and the fourth read triggers a fresh
        /// shuffle.
        /// </summary>
        private dynamic GetNextEffect
        {
            // Synchronized makes the getter lock on this instance, so a dequeue cannot interleave
            // with a refill.
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                dynamic result;
                while (!this._effectsCache.TryDequeue(out result))
                {
                    // Ordering the indices by random keys yields a random permutation, which is
                    // then enqueued in that order.
                    Enumerable.Range(0, Effects.Length).OrderBy(i => Random.Next()).ForEach(i => this._effectsCache.Enqueue(this.Effects[i]));
                }
                return result;
            }
        }

        public FormWorkerMvLoading()
        {
            this.Name = Lang.Get("loading", false, false);
            this.Text = Lang.Get("loading", false, false) + "...";
            // The work starts on Shown rather than in the constructor, so the progress form is
            // visible while images load.
            this.Shown += (sender, args) =>
            {
                // The scheduler is captured inside the Shown handler, which runs on the UI thread,
                // so BeginUpdate runs on the thread that owns the list view. The properties travel
                // as state and are read back through dynamic.
                Task.Factory.StartNew(arg =>
                {
                    var listView = (arg as dynamic).ListView as ListView;
                    if (listView != null)
                    {
                        listView.BeginUpdate();
                    }
                    return new
                    {
                        ListView = listView,
                        NewFiles = (arg as dynamic).NewFiles as String[],
                        OldItems = (arg as dynamic).OldItems as ListViewItem[]
                    };
                }, new
                {
                    ListView = this.ListView,
                    NewFiles = this.NewFiles,
                    OldItems = this.OldItems
                }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.FromCurrentSynchronizationContext()).
                ContinueWith(task =>
                {
                    // With no list view or no files, loading is skipped, but the chain still
                    // continues to finish the form.
                    if (task.Result.ListView != null && !task.Result.NewFiles.IsNullOrEmpty())
                    {
                        // Thumbnails are scaled to the small image list's size.
                        var imageSize = task.Result.ListView.SmallImageList.ImageSize;
                        // Records every path claimed in this batch, originals included, so
                        // parallel workers never pick the same temp file; only the keys are used,
                        // and the values stay null.
                        var existPaths = new ConcurrentDictionary<String, FileStream>();
                        // AsOrdered keeps the results in NewFiles order, so list items follow the
                        // order of the input files even though decoding runs in parallel.
                        var images = task.Result.NewFiles.AsParallel().AsOrdered().
                                      Select(oldPath =>
                                      {
                                          try
                                          {
                                              var path = oldPath;
                                              var srcExtension = Path.GetExtension(oldPath);
                                              ImageInfo info = null;
                                              Guid id;
                                              // The stream stays open after a successful load and
                                              // is stored in the item's Tag, so the file remains
                                              // open; it is disposed here only when decoding
                                              // fails.
                                              var stream = File.OpenRead(oldPath);
                                              try
                                              {
                                                  using (var img = Image.FromStream(stream))
                                                  {
                                                      // RawFormat is the format detected from the file's
                                                      // content, not from its extension.
                                                      var format = img.RawFormat;
                                                      var saveFormat = format;
                                                      info = new ImageInfo
                                                      {
                                                          Img_Path = oldPath,
                                                          Height = img.Height,
                                                          Width = img.Width,
                                                          RotateFlip = GetImgRotateFlipType(img)
                                                      };
                                                      // Chooses where the image will live. When the
                                                      // content matches the extension, no branch fires and
                                                      // path stays oldPath. Example: a PNG file named
                                                      // photo.jpg gives format Png and extension .jpg, so
                                                      // it gets a temp path named after the GUID with a
                                                      // png extension. Only ".tiff" counts as a match for
                                                      // TIFF, so a ".tif" file is re-saved. The loop draws
                                                      // a new GUID whenever TryAdd finds the chosen path
                                                      // already taken.
                                                      do
                                                      {
                                                          id = Guid.NewGuid();
                                                          if (format.Equals(ImageFormat.Bmp) && !String.Equals(".bmp", srcExtension, StringComparison.OrdinalIgnoreCase))
                                                          {
                                                              path = PathExt.GetValidPath(Global.TempDir, id.ToString("N"), "bmp", existPaths.Keys.ToArray());
                                                              saveFormat = ImageFormat.Bmp;
                                                          }
                                                          else if (format.Equals(ImageFormat.Jpeg) &&
                                                              !String.Equals(".jpg", srcExtension, StringComparison.OrdinalIgnoreCase) &&
                                                              !String.Equals(".jpeg", srcExtension, StringComparison.OrdinalIgnoreCase))
                                                          {
                                                              path = PathExt.GetValidPath(Global.TempDir, id.ToString("N"), "jpg", existPaths.Keys.ToArray());
                                                              saveFormat = ImageFormat.Jpeg;
                                                          }
                                                          else if (format.Equals(ImageFormat.Tiff) && !String.Equals(".tiff", srcExtension, StringComparison.OrdinalIgnoreCase))
                                                          {
                                                              path = PathExt.GetValidPath(Global.TempDir, id.ToString("N"), "tiff", existPaths.Keys.ToArray());
                                                              saveFormat = ImageFormat.Tiff;
                                                          }
                                                          else if (format.Equals(ImageFormat.Png) && !String.Equals(".png", srcExtension, StringComparison.OrdinalIgnoreCase))
                                                          {
                                                              path = PathExt.GetValidPath(Global.TempDir, id.ToString("N"), "png", existPaths.Keys.ToArray());
                                                              saveFormat = ImageFormat.Png;
                                                          }
                                                          else if (!format.Equals(ImageFormat.Bmp) && !format.Equals(ImageFormat.Jpeg) && !format.Equals(ImageFormat.Tiff) && !format.Equals(ImageFormat.Png))
                                                          {
                                                              path = PathExt.GetValidPath(Global.TempDir, id.ToString("N"), "png", existPaths.Keys.ToArray());
                                                              saveFormat = ImageFormat.Png;
                                                          }
                                                      } while (!existPaths.TryAdd(path, null));
                                                      if (!String.Equals(path, oldPath, StringComparison.Ordinal))
                                                      {
                                                          // Re-encodes the image into the temp folder in the
                                                          // format that matches the new extension.
                                                          img.Save(path, saveFormat);
                                                      }
                                                      else
                                                      {
                                                          // The original file is used as is. The thumbnail is
                                                          // made before the using block disposes img, and the
                                                          // stream is returned still open.
                                                          return new
                                                          {
                                                              Info = info,
                                                              Key = id.ToString("N"),
                                                              Image = img.ScaleImage(imageSize, ImageLayout.Zoom, System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic, false),
                                                              Stream = stream
                                                          };
                                                      }
                                                  }
                                              }
                                              catch
                                              {
                                                  // Closes the file before the exception reaches the
                                                  // outer catch, which drops this file.
                                                  stream.Dispose();
                                                  throw;
                                              }
                                              // Reopens the converted copy, so the info and the
                                              // returned stream describe the temp file rather than
                                              // the source.
                                              if (!String.Equals(path, oldPath, StringComparison.Ordinal))
                                              {
                                                  var newStream = File.OpenRead(path);
                                                  try
                                                  {
                                                      using (var img = Image.FromStream(newStream))
                                                      {
                                                          info = new ImageInfo
                                                          {
                                                              Img_Path = path,
                                                              Height = img.Height,
                                                              Width = img.Width,
                                                              RotateFlip = GetImgRotateFlipType(img)
                                                          };
                                                          return new
                                                          {
                                                              Info = info,
                                                              Key = id.ToString("N"),
                                                              Image = img.ScaleImage(imageSize, ImageLayout.Zoom, System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic, false),
                                                              Stream = newStream
                                                          };
                                                      }
                                                  }
                                                  catch
                                                  {
                                                      newStream.Dispose();
                                                      throw;
                                                  }
                                              }
                                          }
                                          catch { }
                                          return null;
                                      }).
                                      Where(item => item != null).ToArray();
                        // This continuation runs on the thread pool, so image list changes are
                        // marshalled to the list view's thread. The key is the GUID string, which
                        // is fresh even for files used in place.
                        task.Result.ListView.Invoke(new Action(() => images.ForEach(item => task.Result.ListView.SmallImageList.Images.Add(item.Key, item.Image))));
                        // Runs sequentially on this thread, and each item draws the next effect
                        // from the shared deck.
                        var listViewItems = images.Select((item, index) =>
                        {
                            dynamic effect = GetNextEffect;
                            var info = item.Info;
                            if (info != null)
                            {
                                // Copies the drawn effect into the image info.
                                info.Trans_Effect = (ImageEffect)effect.Key;
                            }
                            // The caption is the localized effect name. The raw name is kept
                            // alongside, so the caption can be translated again later.
                            var listViewItem = new ListViewItem(Lang.Get(effect.Name as string, false, false))
                            {
                                ImageKey = item.Key
                            };
                            // Per-item data for later consumers: the effect, the image info, and
                            // the open stream of the file being used.
                            listViewItem.Tag = new
                            {
                                mvEffect = (ImageEffect)effect.Key,
                                imgInfo = info,
                                short_path = item.Stream
                            };
                            return new
                            {
                                Item = listViewItem,
                                Text = effect.Name as string
                            };
                        }).ToArray();
                        // Items are added in one AddRange on the UI thread, while redraws are
                        // still suspended.
                        task.Result.ListView.Invoke(new Action(() => task.Result.ListView.Items.AddRange(listViewItems.Select(item => item.Item).ToArray())));
                        // Re-localizes every caption when the language changes. The handler keeps
                        // a reference to these items.
                        Lang.CurrentLanguageChanged += (_s, _a) =>
                        {
                            listViewItems.ForEach(item => item.Item.Text = Lang.Get(item.Text, false, false));
                        };
                    }
                    // Forwards only what the final step needs.
                    return new
                    {
                        ListView = task.Result.ListView,
                        OldItems = task.Result.OldItems
                    };
                }, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default)
                .ContinueWith(task =>
                {
                    // Runs on the UI context again, which pairs this call with the earlier
                    // BeginUpdate.
                    if (task.Result.ListView != null)
                    {
                        task.Result.ListView.EndUpdate();
                        if (ActionRefreshListView != null)
                        {
                            ActionRefreshListView(task.Result.ListView, EventArgs.Empty);
                        }
                    }
                    // Always called with OldItems and true, even when no new files were loaded.
                    var conversionTask = this.GenerateConversionTask(task.Result.OldItems, true);
                    if (conversionTask != null)
                    {
                        // Playback runs on the main form's thread, and this form closes with OK
                        // only when Playback invokes its completion callback. When no task is
                        // produced, the form closes at once.
                        this.FormMainMV.BeginInvokeIfRequired(new Action<FormMainMV, ConversionTask, Form>((player, ctx, progress) =>
                        {
                            player.Playback(ctx, () =>
                            {
                                progress.BeginInvokeIfRequired(new Action<Form>(form =>
                                {
                                    form.DialogResult = DialogResult.OK;
                                }), progress);
                            });
                        }), this.FormMainMV, conversionTask, this);
                    }
                    else
                    {
                        this.DialogResult = DialogResult.OK;
                    }
                }, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
            };
        }

        /// <summary>
        /// Shared by every instance; it is read only from the synchronized GetNextEffect getter.
        /// </summary>
        private static readonly Random Random = new Random();

        /// <summary>
        /// Maps the EXIF orientation tag (0x112) to a RotateFlipType. For example, value 6 gives
        /// Rotate90FlipNone and value 3 gives Rotate180FlipNone. A missing tag makes
        /// GetPropertyItem throw, and the catch then returns no rotation. A value that is not a
        /// UInt16 defaults to 1, and an out-of-range value falls to default; both give no rotation.
        /// </summary>
        internal static RotateFlipType GetImgRotateFlipType(Image image)
        {
            try
            {
                switch ((image.GetPropertyItem(0X112).GetValue() as UInt16?).GetValueOrDefault(1))
				{
                    case 1:
                        return RotateFlipType.RotateNoneFlipNone;
                    case 2:
                        return RotateFlipType.RotateNoneFlipX;
                    case 3:
                        return RotateFlipType.Rotate180FlipNone;
                    case 4:
                        return RotateFlipType.Rotate180FlipX;
                    case 5:
                        return RotateFlipType.Rotate90FlipX;
                    case 6:
                        return RotateFlipType.Rotate90FlipNone;
                    case 7:
                        return RotateFlipType.Rotate270FlipX;
                    case 8:
                        return RotateFlipType.Rotate270FlipNone;
                    default:
                        return RotateFlipType.RotateNoneFlipNone;
				}
            }
            catch
            {
                return RotateFlipType.RotateNoneFlipNone;
            }
        }
    }
}
