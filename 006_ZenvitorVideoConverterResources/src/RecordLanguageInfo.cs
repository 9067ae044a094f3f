namespace Zenvitor.VideoConverter.Resources
{
  /// <summary>
  /// A recorder language pack in the Lang folder. Languages reads a file as this kind when it does
  /// not read as a LanguageInfo; its items are then looked up the same way.
  /// </summary>
  public class RecordLanguageInfo : LanguageInfo
  {
  }
}
