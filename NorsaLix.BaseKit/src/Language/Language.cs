/*
 * Holds translations as a map from language tag to a map from text key to text, and serves lookups
 * for the current language with a fallback to the default language and then to a caller's default
 * text. The constructor makes the newest subclass instance the shared static instance, which the
 * static helpers and the fallback logic read, so a subclass must be constructed before
 * LoadConfigFile or GetPreferredLanguageForDict is used. LoadConfigFile reads an embedded JSON
 * resource, picks the default language, merges the translations and picks the current language.
 * GetText can instead resolve against a caller-supplied dictionary, choosing its language by user
 * setting, device culture, default language, then first entry.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;

using NorsaLix.BaseKit.Services;

namespace NorsaLix.BaseKit.Language
{
  public abstract class Language : ILanguageChanged
  {
    protected List<string> _availableLanguages;
    /// <summary>
    /// Outer key is a language tag such as "en", inner key a text key; filled by AddTranslations
    /// and emptied whenever DefaultLanguage is set to a different value.
    /// </summary>
    private Dictionary<string, Dictionary<string, string>> _mapping;
    /// <summary>
    /// Set by each constructor call, so the most recently constructed subclass instance is the one
    /// that Instance, the static methods and the fallback lookups use.
    /// </summary>
    protected internal static Language _instance;

    protected abstract void ProcessStringMapping();

    protected abstract Stream GetLanguageContent();

    protected Language()
    {
      _mapping = new Dictionary<string, Dictionary<string, string>>();
      _instance = this;
    }

    public static Language Instance
    {
      get
      {
        return _instance;
      }
    }

    /// <summary>
    /// A plain property: setting it neither checks the tag against loaded translations nor raises
    /// LanguageChangedEvent; callers do that with NotifyLanguageChange.
    /// </summary>
    public string CurrentLanguage { get; set; }

    protected string _defaultLanguage = "en";

    public string DefaultLanguage
    {
      get
      {
        return _defaultLanguage;
      }

      // Changing the default to a different tag drops every loaded translation, so translations
      // must be added after it is set; LoadConfigFile writes the field directly and keeps them.
      set
      {
        if (value.CompareTo(_defaultLanguage) != 0)
        {
          _mapping.Clear();
        }
        _defaultLanguage = value;
      }
    }

    public string GetNativeNameFromLanguageTag(string code)
    {
      // Uses the framework's culture data, e.g. "de" gives "Deutsch".
      var nativeName = CultureInfo.GetCultureInfoByIetfLanguageTag(code).NativeName;
      return nativeName;
    }

    public string GetLanguageTagFromNativeName(string name)
    {
      // Searches every known culture and returns the tag of the first one whose native name
      // matches exactly; First throws InvalidOperationException when none matches.
      var code = CultureInfo.GetCultures(CultureTypes.AllCultures).First(c => c.NativeName == name).IetfLanguageTag;
      return code;
    }

    public List<string> GetSupportedLanguagesByLanguageTag()
    {
      // Copies the loaded tags into a new list, so changing the result does not touch the
      // translations.
      var result = new List<string>();
      foreach (string tag in this._mapping.Keys)
      {
        result.Add(tag);
      }
      return result;
    }

    public Dictionary<string, string> GetSupportedLanguagesByNativeName()
    {
      var result = new Dictionary<string, string>();

      foreach (var tag in this._mapping.Keys)
      {
        // Maps each loaded tag to its native name, keyed by tag, in the order the mapping
        // enumerates its keys.
        var nativeName = CultureInfo.GetCultureInfoByIetfLanguageTag(tag).NativeName;
        if (nativeName != null || String.Equals(nativeName,"" ) != true)
        {
          result.Add(tag, nativeName);
        }
      }
      return result;
    }

    /// <summary>
    /// Merges into the existing mapping instead of replacing it; a null argument leaves everything
    /// unchanged, and language tags new to the mapping get a fresh inner dictionary.
    /// </summary>
    public void AddTranslations(Dictionary<string, Dictionary<string, string>> translations)
    {
      if (translations != null)
      {
        foreach (string languageKey in translations.Keys)
        {
          if (!this._mapping.ContainsKey(languageKey))
          {
            this._mapping.Add(languageKey, new Dictionary<string, string>());
          }

          foreach (string wordKey in translations[languageKey].Keys)
          {
            if (!this._mapping[languageKey].ContainsKey(wordKey))
            {
              this._mapping[languageKey].Add(wordKey, translations[languageKey][wordKey]);
            }
            else
            {
              // an existing key is overridden, so a later language file can override keys of an earlier one
              this._mapping[languageKey][wordKey] = translations[languageKey][wordKey];
            }
          }
        }
      }
    }

    /// <summary>
    /// Looks the key up in the given language and, on a miss, retries once in the default language;
    /// a miss there yields defaultText, textKey when defaultText is null, or an empty string when
    /// nullable is true. Example: current "de", default "en", key only in "en": the "de" lookup
    /// throws, and the retry returns the English text.
    /// </summary>
    private string GetTextForLanguage(string textKey, string languageKey, string defaultText, Dictionary<string, Dictionary<string, string>> i18nDict, Boolean nullable = false)
    {
      string result = String.Empty;

      try
      {
        result = i18nDict[languageKey][textKey];
      }
      catch (KeyNotFoundException)
      {
        // translation for @textKey not found
        if (languageKey != _instance.DefaultLanguage)
        {
          // The retry passes false for nullable, so the empty result for nullable only occurs when
          // the requested language already equals the default; otherwise a miss in both returns
          // defaultText or textKey.
          return GetTextForLanguage(textKey, _instance.DefaultLanguage, defaultText, i18nDict, false);
        }
        else
        {
          if (!nullable)
          {
            if (defaultText != null)
            {
              result = defaultText;
            }
            else
            {
              // Reached only when a caller passes null explicitly, because GetText's defaultText
              // parameter defaults to an empty string, which is returned as is.
              result = textKey;
            }
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Without a caller dictionary the loaded mapping and CurrentLanguage are used; with a
    /// non-empty one its own best language is chosen and the loaded mapping is ignored. A null text
    /// stored in a dictionary is turned into an empty string, so the result is never null.
    /// </summary>
    public string GetText(string textKey, string defaultText = "", Dictionary<string, Dictionary<string, string>> i18nText = null, Boolean nullable = false)
    {
      string languageKey;
      Dictionary<string, Dictionary<string, string>> dict = _mapping;
      if (i18nText == null || !i18nText.Any())
      {
        // for fast text output the already cached _mapping is used
        languageKey = _instance.CurrentLanguage;
      }
      else
      {
        languageKey = GetPreferredLanguageForDict(i18nText);
        dict = i18nText;
      }

      var item = GetTextForLanguage(textKey, languageKey, defaultText, dict, nullable);
      if (item == null)
      {
        item = string.Empty;
      }

      return item;
    }

    /// <summary>
    /// Chooses in this order: the user language stored in ApplicationData if it is a key of
    /// langDict, the device UI culture's two-letter code, the default language, and finally the
    /// first key the dictionary enumerates. Example: device culture "de-AT" yields "de", which does
    /// not match a dictionary keyed only "de-AT"; an empty dictionary yields null.
    /// </summary>
    public static string GetPreferredLanguageForDict(Dictionary<string, Dictionary<string, string>> langDict)
    {
      var deviceLanguage = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
      string bestMatch; 
      var deviceSpecific = new ApplicationData();
      // A fresh ApplicationData is created and loaded on every call to read the stored user
      // language.
      deviceSpecific.Load();
      var userLanguage = deviceSpecific.UserLanguage;

      if (deviceSpecific.UserLanguage != null && deviceSpecific.UserLanguage != "")
      {
        foreach (var key in langDict.Keys)
        {
          // Exact, case-sensitive match only: a stored "en-US" does not select an "en" entry.
          if (key.Equals(userLanguage)) return bestMatch = key;  
        }
      }

      if (langDict.ContainsKey(deviceLanguage))
        bestMatch = (deviceLanguage);
      else if (langDict.ContainsKey(_instance.DefaultLanguage))
        bestMatch = (_instance.DefaultLanguage);
      else
        bestMatch = (langDict.FirstOrDefault().Key);
      
      return bestMatch;
    }

    /// <summary>
    /// Shape of the embedded JSON: {"default-language": "en", "languages": {"en": {"key":
    /// "text"}}}.
    /// </summary>
    private class LanguageDTO
    {
      [JsonProperty("default-language")]
      public string DefaultLanguage { get; set; }
      [JsonProperty("languages")]
      public Dictionary<string, Dictionary<string, string>> Dictionaries { get; set; }
    }

    /// <summary>
    /// The resource name is the namespace of brandedClass plus "." plus FileName, e.g. a type in
    /// "App.Res" with "lang.json" gives "App.Res.lang.json", looked up in that type's assembly. The
    /// default language is the file's own if it has a dictionary for it, otherwise the first
    /// language listed; translations are then merged and the current language picked from the
    /// file's languages.
    /// </summary>
    public static void LoadConfigFile(Type brandedClass, string FileName)
    {
      // Any exception, such as a missing resource or malformed JSON, is caught and discarded,
      // leaving whatever steps completed before it in effect.
      try
      {
        Assembly resourceLoader = brandedClass.GetTypeInfo().Assembly;
        string resourcePath = brandedClass.Namespace + "." + FileName;

        using (var streamReader = new StreamReader(resourceLoader.GetManifestResourceStream(resourcePath)))
        {
          var openConfigFile = streamReader.ReadToEnd();
          LanguageDTO config = JsonConvert.DeserializeObject<LanguageDTO>(openConfigFile);

          if (config.DefaultLanguage != null && config.Dictionaries.ContainsKey(config.DefaultLanguage))
            _instance._defaultLanguage = config.DefaultLanguage;
          else
            _instance._defaultLanguage = config.Dictionaries.FirstOrDefault().Key;

          _instance.AddTranslations(config.Dictionaries);
          _instance.CurrentLanguage = GetPreferredLanguageForDict(config.Dictionaries);
        }
      }
      catch (Exception)
      {
      } 
    }

    public event EventHandler LanguageChangedEvent;
    /// <summary>
    /// Raises LanguageChangedEvent with empty arguments; it is not raised automatically when
    /// CurrentLanguage changes.
    /// </summary>
    public void NotifyLanguageChange()
    {
      EventArgs empty = new EventArgs();
      this.OnLangChanged(empty);
    }

    private void OnLangChanged(EventArgs e)
    {
      if (this.LanguageChangedEvent != null)
      {
        LanguageChangedEvent(this, e);
      }
    }

    #region ids

    /// <summary>
    /// Text keys for GetText; the value, not the constant's name, is what is looked up.
    /// </summary>
    public const string InitPageQrCode = "InitPageQrCode";
    public const string InitPageScan = "InitPageScan";
    public const string InitPageReload = "InitPageReload";
    public const string InitPageConnect = "InitPageConnect";


    public const string InitPageManConnect = "InitPageManConnect";
    public const string InitPageManDescription = "InitPageManDescription";
    public const string InitPageFinish = "InitPageFinish";
    public const string InitPageLocations = "InitPageLocations";

    public const string InitPageSsid = "InitPageSsid";
    public const string InitPageId = "InitPageId";
    public const string InitPagePassword = "InitPagePassword";

    public const string InitPageMsgTitleInfo = "InitPageMsgTitleInfo";

    public const string InitPageMsgWifiNotFound = "InitPageMsgWifiNotFound";
    public const string InitPageMsgWifiNotConnected = "InitPageMsgWifiNotConnected";
    public const string InitPageMsgOK = "InitPageMsgOK";
    public const string InitPageContinue = "InitPageContinue";
    public const string InitPageMsgCancel = "InitPageMsgCancel";

    public const string InitPageQRCodeWrong = "InitPageQRCodeWrong";
    public const string InitPageError = "InitPageError";

    public const string InitPageMsgDeviceAlreadyAdded = "InitPageMsgDeviceAlreadyAdded";
    public const string InitPageMsgNoLocations = "InitPageMsgNoLocations";

    public const string InitPageInfoText = "InitPageInfoText";

    public const string InitPageMsgCouldNotReplace = "InitPageMsgCouldNotReplace";

    public const string InitPageOr = "InitPageOr";
    public const string InitPageEnteredCodeWrong = "InitPageEnteredCodeWrong";
    public const string InitPagePasswordWrong = "InitPagePasswordWrong";
    public const string InitPageInputRequired = "InitPageInputRequired";
    public const string InitPageWrongInput = "InitPageWrongInput";
    public const string InitPageSetupNotLoaded = "InitPageSetupNotLoaded";
    public const string InitPageWrongCreds = "InitPageWrongCreds";
    public const string InitPageDone = "InitPageDone";
    public const string InitPageSelect = "InitPageSelect";
    public const string InitPageMainDevice = "InitPageMainDevice";
    /// <summary>
    /// The value differs from the name here, so the translation files must use "InitPageGateway".
    /// </summary>
    public const string InitPageGatewayWifi = "InitPageGateway";
    public const string InitPageGatewaySim = "InitPageGatewaySim";
    public const string InitPageGatewayWifiMainDevice = "InitPageGatewayMainDevice";
    public const string InitPageGatewaySimMainDevice = "InitPageGatewaySimMainDevice";

    public const string InitPageDeviceTypeNotSupported = "InitPageDeviceTypeNotSupported";
    public const string InitPageMsgDeviceCompleted = "InitPageMsgDeviceCompleted";

    public const string SetupPageSubmit = "SetupPageSubmit";
    public const string SetupPageCountries = "SetupPageCountries";
    public const string SetupPageCancel = "SetupPageCancel";
    public const string SetupPageSendCertificates = "SetupPageSendCertificates";
    public const string SetupPageSendTokens = "SetupPageSendTokens";
    public const string SetupPageSendSetup = "SetupPageSendSetup";
    public const string SetupPageMsgTitleNotConnected = "SetupPageMsgTitleNotConnected";
    public const string SetupPageMsgNotConnected = "SetupPageMsgNotConnected";
    public const string SetupPageError = "SetupPageError";
    public const string SetupPageInfo = "SetupPageInfo";
    public const string SetupPageOk = "SetupPageOk";
    public const string SetupPageRetry = "SetupPageRetry";

    public const string StatusPageWaitingDeviceState = "StatusPageWaitingDeviceState";
    public const string StatusPageReboot = "StatusPageReboot";
    public const string StatusPageDeviceState = "StatusPageDeviceState";
    public const string StatusPageInfoOK = "StatusPageInfoOK";
    public const string StatusPageInfoNOK = "StatusPageInfoNOK";
    public const string StatusPageSC = "StatusPageSC";
    public const string StatusPageSK = "StatusPageSK";
    public const string StatusPageCA = "StatusPageCA";
    public const string StatusPageT1 = "StatusPageT1";
    public const string StatusPageT2 = "StatusPageT2";
    public const string StatusPageSU = "StatusPageSU";
    public const string StatusPageAttachedDevices = "StatusPageAttachedDevices";
    public const string StatusPageLocation = "StatusPageLocation";
    public const string StatusPageTCUID = "StatusPageTCUID";

    public const string TransferViewSend = "TransferViewSend";
    public const string TransferViewOK = "TransferViewOK";
    public const string TransferViewRemoveDevices = "TransferViewRemoveDevices";
    public const string TransferViewInfo = "TransferViewInfo";
    public const string TransferViewDeviceSent = "TransferViewDeviceSent";
    public const string TransferViewNoDevicesForOnboarding = "TransferViewNoDevicesForOnboarding";
    public const string TransferViewCancel = "TransferViewCancel";

    public const string GroupManagementViewSave = "GroupManagementViewSave";
    public const string GroupManagementViewSelection = "GroupManagementViewSelection";
    public const string GroupManagementViewCancel = "GroupManagementViewCancel";
    public const string GroupManagementViewClose = "GroupManagementViewClose";
    public const string GroupManagementViewDelete = "GroupManagementViewDelete";
    public const string GroupManagementViewInfo = "GroupManagementViewInfo";
    public const string GroupManagementViewRename = "GroupManagementViewRename";
    public const string GroupManagementViewAddSibling = "GroupManagementViewAddSibling";
    public const string GroupManagementViewAddChild = "GroupManagementViewAddChild";
    /// <summary>
    /// Shares its key with LocationSelectionPageEnterLocationName, so both resolve to the same
    /// translation.
    /// </summary>
    public const string GroupManagementViewAddChildLongText = "LocationSelectionPageEnterLocationName";
    public const string GroupManagementViewLocationName = "GroupManagementViewLocationName";
    public const string GroupManagementViewRenameLongText = "GroupManagementViewRenameLongText";
    public const string GroupManagementViewConfirmDelete = "GroupManagementViewConfirmDelete";
    public const string GroupManagementViewYes = "GroupManagementViewYes";
    public const string GroupManagementViewNoOfflineAction = "GroupManagementViewNoOfflineAction";

    public const string LocationSelectionPageInfo = "LocationSelectionPageInfo";
    public const string LocationSelectionPageOk = "LocationSelectionPageOk";
    public const string LocationSelectionPageAdd = "LocationSelectionPageAdd";
    public const string LocationSelectionPageEnterLocationName = "LocationSelectionPageEnterLocationName";
    public const string LocationSelectionPageSave = "LocationSelectionPageSave";
    public const string LocationSelectionSelectedLocation = "LocationSelectionSelectedLocation";

    /// <summary>
    /// These values are plain English phrases; used with GetText and its default defaultText they
    /// yield an empty string unless a dictionary holds them as keys.
    /// </summary>
    public const string IoTDeviceCommunicationHandlerMsgInfo = "Info";
    public const string IoTDeviceCommunicationHandlerMsgCertificates = "Deploy of certificates failed";
    public const string IoTDeviceCommunicationHandlerMsgSetup = "Deploy of Setup failed";
    public const string IoTDeviceCommunicationHandlerMsgTokens = "Deploy of tokens failed";
    public const string IoTDeviceCommunicationHandlerMsgReboot = "Reboot failed";
    public const string IoTDeviceCommunicationHandlerMsgState = "Get state failed";

    public const string SingleSelctionViewSave = "SingleSelctionViewSave";

    #endregion
  }
}
