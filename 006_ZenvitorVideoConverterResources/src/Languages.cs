/*
 * Loads language packs, tracks the current one and looks up translated strings in it. The static
 * constructor parses the packs embedded as string resources. Refresh then scans the Lang folder
 * beside the application and merges file packs with the embedded ones into Langs. Setting
 * CurrentLanguage rescans the folder, picks a pack by name (falling back to English and then to
 * the first pack), re-runs every stored binding and raises CurrentLanguageChanged. The Bind
 * methods write translated text into a control property, object property or tooltip right away and
 * store the writer so that later language changes repeat it; Unbind removes those entries.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.FastReflection;
using Zenvitor.Infrastructure.SystemEx;
using Zenvitor.Infrastructure.Utility;
using Zenvitor.VideoConverter.Resources.Properties;

namespace Zenvitor.VideoConverter.Resources
{
  public static class Languages
  {
    /// <summary>
    /// Fallback pack name. Lookups compare it to LanguageInfo.Name ignoring case.
    /// </summary>
    private const string DefaultLanguageName = "English";
    private static readonly string LanguageDirectory;
    /// <summary>
    /// Keyed by target plus property or tooltip, so one target property holds at most one binding.
    /// Each value re-applies that binding's text.
    /// </summary>
    private static readonly ConcurrentDictionary<BoundObject, Action<BoundObject>> ChangeLanguageList;
    /// <summary>
    /// Packs built from the embedded resources. It is set once in the static constructor and merged
    /// into Langs by every Refresh.
    /// </summary>
    private static readonly LanguageInfo[] InnerLangs;
    private static LanguageInfo _currentLanguage;

    public static event EventHandler CurrentLanguageChanged;

    /// <summary>
    /// Public way to raise the event. The CurrentLanguage setter raises it itself after re-applying
    /// bindings.
    /// </summary>
    public static void OnCurrentLanguageChanged()
    {
      if (CurrentLanguageChanged != null)
      {
        CurrentLanguageChanged(null, EventArgs.Empty);
      }
    }

    /// <summary>
    /// Identifies one binding target: an instance plus either a property name or a tooltip.
    /// Equality compares all three members, so a control bound to two properties, or to a property
    /// and a tooltip, gives separate keys.
    /// </summary>
    private struct BoundObject : IEquatable<BoundObject>
    {
      public object Instance;
      public string Property;
      public ToolTip ToolTip;

      public bool Equals(BoundObject other)
      {
        return Equals(Instance, other.Instance) && string.Equals(Property, other.Property) && Equals(ToolTip, other.ToolTip);
      }

      public override bool Equals(object obj)
      {
        if (obj == null)
          return false;

        return obj is BoundObject && Equals((BoundObject)obj);
      }

      public override int GetHashCode()
      {
        unchecked
        {
          int result = (Instance != null ? Instance.GetHashCode() : 0);
          result = (result * 397) ^ (Property != null ? Property.GetHashCode() : 0);
          result = (result * 397) ^ (ToolTip != null ? ToolTip.GetHashCode() : 0);
          return result;
        }
      }

      public static bool operator ==(BoundObject left, BoundObject right)
      {
        return left.Equals(right);
      }

      public static bool operator !=(BoundObject left, BoundObject right)
      {
        return !left.Equals(right);
      }
    }

    /// <summary>
    /// Order matters here: LanguageDirectory and InnerLangs must be set before Refresh, which reads
    /// both.
    /// </summary>
    static Languages()
    {
      LanguageDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Lang");
      ChangeLanguageList = new ConcurrentDictionary<BoundObject, Action<BoundObject>>();
      // Each static string property of the resources class is parsed as pack XML. The property
      // name becomes Name, and a property named with an _img suffix, if present, supplies the
      // image. Resources that fail to parse are dropped, and the rest are sorted by LangName
      // ignoring case.
      InnerLangs = typeof(Properties.Languages).GetProperties(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).Where(info => info.PropertyType == typeof(string)).Select(info =>
                {
                  try
                  {
                    using (StringReader stringReader =
                      new StringReader(Convert.ToString(info.FastGetValue(null))))
                    using (
                      XmlTextToLowerReader xmlTextToLowerReader =
                        new XmlTextToLowerReader(stringReader) { Names = new[] { "information", "item" } })
                    using (
                      XmlReader reader = XmlReader.Create(xmlTextToLowerReader,
                        new XmlReaderSettings()
                        {
                          IgnoreComments = true,
                          IgnoreWhitespace = true
                        }))
                    {
                      LanguageInfo info1 = new XmlSerializer(typeof(LanguageInfo)).Deserialize(reader) as LanguageInfo;
                      if (info1 != null)
                      {
                        info1.Name = info.Name;
                        try
                        {
                          info1.Image = RuntimeExt.InvokeStaticGetProperty(string.Format("{0}_img", info1.Name), typeof(Properties.Languages), new object[0]) as Image;
                        }
                        catch
                        {
                        }
                      }
                      return info1;
                    }
                  }
                  catch
                  {
                    return null;
                  }
                }).Where(info => info != null).OrderBy(info => info.LangName, StringComparer.OrdinalIgnoreCase).ToArray();

      Refresh();
    }

    /// <summary>
    /// Current pack list. Refresh replaces it as a whole, and every name lookup searches it.
    /// </summary>
    internal static LanguageInfo[] Langs { get; set; }

    internal static LanguageInfo CurrentLanguage
    {
      get { return _currentLanguage; }
      set
      {
        // A null assignment is ignored, leaving the language and all bindings unchanged.
        if (value == null)
          return;

        // Rescans first so that packs added or edited on disk since the last load are used.
        if (Directory.Exists(LanguageDirectory))
        {
          Refresh();
        }

        // The pack is looked up again by name in the refreshed Langs rather than storing the
        // passed instance. The stored value is therefore the fresh copy, and an unknown name falls
        // back as in SetLanguage.
        InnerSetLanguage(value.Name);

        if (CurrentLanguage != null)
        {
          // Every stored binding is re-run with its own key, so bound texts switch to the new
          // language.
          ChangeLanguageList.ForEach(item =>
          {
            var action = item.Value;
            if (action != null)
              action(item.Key);
          });
        }

        EventHandler handler = CurrentLanguageChanged;
        if (handler != null)
        {
          handler(null, EventArgs.Empty);
        }
      }
    }

    internal static void SetLanguage(string languageName = DefaultLanguageName)
    {
      // Example: SetLanguage("French") with no French pack selects English, or the first pack in
      // Langs if English is also absent. If Langs is empty, the setter receives null and nothing
      // changes.
      CurrentLanguage = GetExistsLanguageInfo(languageName);
    }

    private static void InnerSetLanguage(string languageName = DefaultLanguageName)
    {
      _currentLanguage = GetExistsLanguageInfo(languageName);
    }

    /// <summary>
    /// Matches Name ignoring case. Returns null only when Langs is empty, since both loaders drop
    /// null entries.
    /// </summary>
    private static LanguageInfo GetExistsLanguageInfo(string languageName = DefaultLanguageName)
    {
      var langInfo = Langs.FirstOrDefault(info => info.Name.Equals(languageName, StringComparison.OrdinalIgnoreCase));
      if (langInfo == null && languageName != DefaultLanguageName)
      {
        langInfo = Langs.FirstOrDefault(info => info.Name.Equals(DefaultLanguageName, StringComparison.OrdinalIgnoreCase));
      }

      return langInfo ?? Langs.FirstOrDefault();
    }

    internal static string Get(string languageKey)
    {
      return Get(languageKey, false);
    }

    /// <summary>
    /// Looks the key up in the current pack and, if it is missing and the current pack is not
    /// English, in the English pack. When neither has it, the key itself is returned; for example,
    /// Get("save") with no such item anywhere yields "save".
    /// </summary>
    internal static string Get(string languageKey, bool isAttribute)
    {
      bool got;
      string value = Get(CurrentLanguage, out got, languageKey, isAttribute);
      if (!got && CurrentLanguage != null && !string.Equals(CurrentLanguage.Name, DefaultLanguageName, StringComparison.OrdinalIgnoreCase))
      {
        LanguageInfo defaultLanguage = GetExistsLanguageInfo(DefaultLanguageName);
        if (defaultLanguage != null)
          value = Get(defaultLanguage, out got, languageKey, isAttribute);
      }

      return value;
    }

    /// <summary>
    /// Tries the cache, then Items ignoring case. Returns the key unchanged when it is absent or
    /// when the lookup throws.
    /// </summary>
    private static string Get(this RecordLanguageInfo language, string languageKey)
    {
      string value = languageKey;
      try
      {
        if (language != null)
        {
          if (language.Cache != null && language.Cache.ContainsKey(languageKey))
          {
            value = language.Cache[languageKey];
          }
          else
          {
            LanguageItem info = language.Items == null ? null : language.Items.FirstOrDefault(item => string.Equals(languageKey, item.Name, StringComparison.OrdinalIgnoreCase));
            if (info != null)
            {
              value = info.Value;
            }
          }
        }
      }
      catch
      {
      }

      return value;
    }

    private static string Get(this LanguageInfo language, string languageKey, bool isAttribute = false)
    {
      bool got;
      return Get(language, out got, languageKey, isAttribute);
    }

    /// <summary>
    /// got reports whether a value was found. The fallback in Get(string, bool) needs it because
    /// the returned value equals the key on a miss.
    /// </summary>
    private static string Get(this LanguageInfo language, out bool got, string languageKey, bool isAttribute = false)
    {
      got = false;
      string value = languageKey;
      if (language != null)
      {
        try
        {
          // Attribute mode reads one of the XmlAttribute fields by name ignoring case; for
          // example, key "langcode" returns LangCode.
          if (isAttribute)
          {
            value = Convert.ToString(language.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Where(info => info.GetCustomAttributes(typeof(XmlAttributeAttribute), false).Any()).FirstOrDefault(info => string.Equals(languageKey, info.Name, StringComparison.OrdinalIgnoreCase)).FastGetValue(language));
            got = true;
          }
          else
          {
            // The cache is tried first. The linear search over Items covers a null cache and, when
            // duplicate names left the cache empty, returns the first matching item.
            if (language.Cache != null && language.Cache.ContainsKey(languageKey))
            {
              value = language.Cache[languageKey];
              got = true;
            }
            else
            {
              LanguageItem info = language.Items == null ? null : language.Items.FirstOrDefault(item => string.Equals(languageKey, item.Name, StringComparison.OrdinalIgnoreCase));
              if (info != null)
              {
                value = info.Value;
                got = true;
              }
            }
          }
        }
        catch (Exception ex)
        {
          // Failures are logged and leave got false, so the caller can still try the English pack.
          Log.I(ex, languageKey, isAttribute, language.Name);
        }

      }

      return value;
    }

    /// <summary>
    /// Writes the translated text plus tail into the property named by the expression, then stores
    /// the writer for later language changes. Binding the same control and property again replaces
    /// the earlier key.
    /// </summary>
    private static void BindLanguage<TTarget, TTargetProperty>(this TTarget control, Expression<Func<TTarget, TTargetProperty>> controlProperty, string languageKey, bool isAttribute = false, string tail = "") where TTarget : Control
    {
      Action<Control, string, string, bool, string> SetControlLanguage = (instance, property, key, isAttr, end) =>
      {
        if (instance != null)
        {
          try
          {
            var property1 = instance.GetType().GetProperty(property);
            // Assigning a single space first makes the final assignment a change even when the new
            // text equals the old one.
            property1.FastSetValue(instance, " ");
            property1.FastSetValue(instance, Get(key, isAttr) + end);
          }
          catch (Exception ex)
          {
            Log.I(ex);
          }
        }
      };

      var obj = new BoundObject()
      {
        Instance = control,
        Property = controlProperty.ExtractPropertyName()
      };

      // The writer goes through the control's InvokeIfRequired. The captured key, attribute flag
      // and tail stay with the stored action.
      Action<BoundObject> set = boundObject =>
      {
        (boundObject.Instance as Control).InvokeIfRequired(false, SetControlLanguage, boundObject.Instance, boundObject.Property, languageKey, isAttribute, tail);
      };

      set(obj);

      // Indexer assignment overwrites any existing binding with an equal key.
      ChangeLanguageList[obj] = set;
    }

    /// <summary>
    /// Works like BindLanguage for any object, but the writer runs directly on the calling thread
    /// with no InvokeIfRequired.
    /// </summary>
    private static void BindObjectLanguage<TTarget, TTargetProperty>(this TTarget @object, Expression<Func<TTarget, TTargetProperty>> objectProperty, string languageKey, bool isAttribute = false, string tail = "")
    {
      Action<object, string, string, bool, string> SetObjectLanguage = (instance, property, key, isAttr, end) =>
      {
        if (instance != null)
        {
          try
          {
            var property1 = instance.GetType().GetProperty(property);
            property1.FastSetValue(instance, " ");
            property1.FastSetValue(instance, Get(key, isAttr) + end);
          }
          catch (Exception ex)
          {
            Log.I(ex);
          }
        }
      };

      var obj = new BoundObject()
      {
        Instance = @object,
        Property = objectProperty.ExtractPropertyName()
      };

      Action<BoundObject> set = boundObject =>
      {
        SetObjectLanguage(boundObject.Instance, boundObject.Property, languageKey, isAttribute, tail);
      };

      set(obj);

      ChangeLanguageList[obj] = set;
    }

    /// <summary>
    /// The key has a null Property, so one control can hold a tooltip binding per ToolTip alongside
    /// its property bindings.
    /// </summary>
    private static void BindToolTipLanguage(this Control control, ToolTip toolTip, string languageKey, bool isAttribute = false, string tail = "")
    {
      Action<Control, ToolTip, string, bool, string> SetToolTipLanguage = (instance, tip, key, isAttr, end) =>
      {
        if (instance != null && tip != null)
        {
          try
          {
            tip.SetToolTip(instance, Get(key, isAttr) + end);
          }
          catch (Exception ex)
          {
            Log.I(ex);
          }
        }
      };

      var obj = new BoundObject()
      {
        Instance = control,
        ToolTip = toolTip,
      };

      Action<BoundObject> set = boundObject =>
      {
        (boundObject.Instance as Control).InvokeIfRequired(false, SetToolTipLanguage, boundObject.Instance, boundObject.ToolTip, languageKey, isAttribute, tail);
      };

      set(obj);

      ChangeLanguageList[obj] = set;
    }

    /// <summary>
    /// Removes every binding of the object, or only those for the given tooltip.
    /// </summary>
    private static void UnbindLanguage(this object @object, ToolTip toolTip = null)
    {
      UnbindLanguage<object, object>(@object, null, toolTip);
    }

    /// <summary>
    /// Synchronized locks on the Languages type, so concurrent unbinds run one at a time.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    private static void UnbindLanguage<TTarget, TTargetProperty>(this TTarget @object, Expression<Func<TTarget, TTargetProperty>> objectProperty = null, ToolTip toolTip = null)
    {
      // Keys are filtered by instance, by property name when an expression is given and by tooltip
      // reference when one is given. They are copied to an array before removal. Example:
      // UnbindLanguage(button) with no other arguments removes both its property bindings and its
      // tooltip bindings.
      ChangeLanguageList.Keys.Where(key => Equals(key.Instance, @object) &&
                                              (objectProperty == null || string.Equals(key.Property, objectProperty.ExtractPropertyName())) &&
                                              (toolTip == null || ReferenceEquals(key.ToolTip, toolTip))).ToArray().ForEach(key =>
                                              {
                                                Action<BoundObject> val;
                                                ChangeLanguageList.TryRemove(key, out val);
                                              });
    }

    /// <summary>
    /// Rebuilds Langs from the Lang folder and the embedded packs, then builds each pack's cache.
    /// </summary>
    private static void Refresh()
    {
      LanguageInfo[] infos = null;
      if (Directory.Exists(LanguageDirectory))
      {
        // Each top-level .xml file is read as a pack named after the file name without its
        // extension. A .png with the same base name supplies the image, and unreadable files are
        // dropped.
        infos = Directory.GetFiles(LanguageDirectory, "*.xml", SearchOption.TopDirectoryOnly).
          Select(path =>
          {
            try
            {
              using (StreamReader oStreamReader = new StreamReader(path))
              using (
                XmlTextToLowerReader xmlTextToLowerReader =
                  new XmlTextToLowerReader(oStreamReader) { Names = new[] { "information", "item" } })
              using (
                XmlReader reader = XmlReader.Create(xmlTextToLowerReader,
                  new XmlReaderSettings()
                  {
                    IgnoreComments = true,
                    IgnoreWhitespace = true
                  }))
              {
                LanguageInfo info = null;
                try
                {
                  //语言包
                  info = new XmlSerializer(typeof(LanguageInfo)).Deserialize(reader) as LanguageInfo;
                  if (info != null)
                  {
                    info.Name = Path.GetFileNameWithoutExtension(path);
                    //加载图片
                    try
                    {
                      using (FileStream fileStream = (new FileInfo(Path.ChangeExtension(path, "png"))).OpenRead())
                      {
                        using (Image image = Image.FromStream(fileStream))
                        {
                          // Copying into a new Bitmap lets the file stream close, since an Image
                          // read from a stream needs that stream open for its lifetime.
                          info.Image = new Bitmap(image);
                        }
                      }
                    }
                    catch { }
                  }
                }
                catch
                {
                  //记录语言包
                  try
                  {
                    // If the file does not deserialize as LanguageInfo, the same reader is tried
                    // as RecordLanguageInfo.
                    info = new XmlSerializer(typeof(RecordLanguageInfo)).Deserialize(reader) as RecordLanguageInfo;
                    if (info != null)
                    {
                      info.Name = Path.GetFileNameWithoutExtension(path);
                      //加载图片
                      try
                      {
                        using (FileStream fileStream = (new FileInfo(Path.ChangeExtension(path, "png"))).OpenRead())
                        {
                          using (Image image = Image.FromStream(fileStream))
                          {
                            info.Image = new Bitmap(image);
                          }
                        }
                      }
                      catch { }
                    }
                  }
                  catch { }
                }

                return info;
              }
            }
            catch
            {
              return null;
            }
          }).Where(info => info != null).OrderBy(info => info.LangName, StringComparer.OrdinalIgnoreCase).ToArray();
      }

      // With no folder, or no readable file in it, the embedded packs are used unchanged.
      if (infos == null || infos.Length == 0)
      {
        Langs = InnerLangs;
      }
      else
      {
        // Packs are matched by Name and LangName. inner holds file-only packs, innerOlds the file
        // copies of embedded packs, updatesOlder the matching embedded copies, and innerNews the
        // embedded packs with no file copy.
        var inner = infos.Except(InnerLangs).ToArray();
        var innerOlds = infos.Except(inner).Intersect(InnerLangs).ToArray();
        var updatesOlder = InnerLangs.Intersect(infos.Except(inner)).ToArray();
        var innerNews = InnerLangs.Except(innerOlds).ToArray();

        // For each file copy, entries found only in the embedded copy are added to the file's own
        // items and informations. A file therefore keeps its translations and gains the keys it
        // lacks. Which entries count as the same follows LanguageItem's equality.
        var updatesNewer = innerOlds.Select(infoNewer =>
        {
          var updateOlder = updatesOlder.FirstOrDefault(info => info == infoNewer);
          if (updateOlder != null)
          {
            infoNewer.Items = (updateOlder.Items != null ? (infoNewer.Items != null ? updateOlder.Items.Except(infoNewer.Items).Union(infoNewer.Items).ToArray() : updateOlder.Items) : infoNewer.Items) ?? new LanguageItem[0];
            infoNewer.Informations = (updateOlder.Informations != null ? (infoNewer.Informations != null ? updateOlder.Informations.Except(infoNewer.Informations).Union(infoNewer.Informations).ToArray() : updateOlder.Informations) : infoNewer.Informations) ?? new LanguageItem[0];
          }
          return infoNewer;
        }).ToArray();

        // The merged list is sorted by LangName and then by Name, using the default comparer.
        Langs = (innerNews.Union(updatesNewer).Union(inner)).OrderBy(info => info.LangName).ThenBy(info => info.Name).ToArray();
      }

      Langs.ForEach(info =>
      {
        try
        {
          // Keys ignore case. Duplicate item names make ToDictionary throw, and the catch leaves
          // an empty cache so that lookups fall back to Items.
          info.Cache = info.Items == null ? null : info.Items.ToDictionary(item => item.Name, item => item.Value, StringComparer.OrdinalIgnoreCase);
          if (info.Cache == null)
            info.Cache = new Dictionary<string, string>();
        }
        catch
        {
          info.Cache = new Dictionary<string, string>();
        }
      });
    }
  }
}
