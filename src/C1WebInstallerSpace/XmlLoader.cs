/*
 * Turns an installer-description XML document into the loader's public fields. The document can
 * come from a file, a string or a URL, and all three entry points build an XmlDocument with no
 * resolver and pass it to LoadInstallerInfoInternal. That method collects Variables into a
 * VarExpander, applies the SetupDefaults flags, and builds one SetupEntry per SetupEntry element,
 * keyed by Id. It then merges SetupPackages product lists by branch and reads the ProgramHelp and
 * ProgramData settings, expanding $(name) references in most text values. Nothing is cleared
 * between loads, so repeated loads on one instance accumulate into the same dictionaries and
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Windows;
using System.Net;


namespace C1WebInstallerSpace
{
  internal class XmlLoader
  {
      #region Entry Class

      /// <summary>
      /// Data holder for one product. Values missing from the XML, or rejected while parsing, stay
      /// at their defaults of null or 0.
      /// </summary>
      public class SetupEntry
      {
          #region Properties

          public string Id { get; set; }
          public string Name { get; set; }
          public string DisplayName { get; set; }
          public string Version { get; set; }
          /// <summary>
          /// The parser accepts only 0, 1 or 2; any other value leaves this at 0.
          /// </summary>
          public int Installable { get; set; }

          public string ImageUrl { get; set; }
          public string MsiUrl { get; set; }
          /// <summary>
          /// Comes from the Size attribute of the MsiUrl element, and stays 0 if that attribute is
          /// absent or not an integer. The other size properties below follow the same rule for
          /// their own elements.
          /// </summary>
          public int MsiSize { get; set; }
          public string MsiUrl64 { get; set; }
          public int MsiSize64 { get; set; }
          public string MsiUrlAlt { get; set; }
          public int MsiSizeAlt { get; set; }
          public string HelpUrl { get; set; }
          public int HelpSize { get; set; }

          public string Blurb { get; set; }
          public string ThemeColor { get; set; }
          public string AdImageUrl { get; set; }

          public string BuildVersion { get; set; }
          /// <summary>
          /// Parsed with the Version constructor. Text it rejects leaves this null, because the
          /// parser swallows the exception.
          /// </summary>
          public Version OSVersion { get; set; }
          public string OSVersionName { get; set; }
          public Version VSVersion { get; set; }
          public string VSVersionName { get; set; }

          #endregion
      }

      #endregion

      #region ** Variable Expander Class

      /// <summary>
      /// Maps "$(name)" keys to values. The ignore-case comparer only decides which names count as
      /// duplicates in AddVariable. GetExpansion substitutes with string.Replace, which matches the
      /// exact case of the stored key.
      /// </summary>
      private class VarExpander
      {
          private Dictionary<string, string> variableDict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

          /// <summary>
          /// Stores the name wrapped as "$(name)", and the first definition wins. For example,
          /// AddVariable("Ver","1") followed by AddVariable("VER","2") keeps $(Ver) as 1.
          /// </summary>
          public void AddVariable(string tagname, string value)
          {
              string key = "$(" + tagname + ")";
              if (!variableDict.ContainsKey(key))
              {
                  variableDict.Add(key, value);
              }
          }

          /// <summary>
          /// Makes one pass over all variables in dictionary enumeration order. A value that itself
          /// contains $(x) is expanded only if x's key comes later in that order.
          /// </summary>
          public string GetExpansion(string source)
          {
              string result = source;
              // Text with no "$(" skips the loop entirely.
              if (result.Contains("$("))
              {
                  // contains variables to expand
                  foreach (string variable in variableDict.Keys)
                  {
                      result = result.Replace(variable, variableDict[variable]);
                  }
              }
              return result;
          }

          /// <summary>
          /// Expands the text, trims its outer whitespace and removes carriage returns. For
          /// multi-line text, each line is also trimmed and its leading underscores become spaces,
          /// so underscores can stand for indentation that the per-line trim would otherwise
          /// remove. For example, "  a\r\n   __b" becomes "a\n   __b" and then the lines "a" and "
          /// b", each followed by Environment.NewLine, so the result ends with a newline.
          /// Single-line text is returned after the outer trim, with no trailing newline.
          /// </summary>
          public string GetExpansionWithTrim(string source)
          {
              // expand first, and then trim inner content
              string srcExpanded = GetExpansion(source).Trim().Replace("\r", "");

              if (srcExpanded.IndexOf('\n') > -1)
              {
                  // replace the leading underscores at the start of each line with spaces
                  string[] lines = srcExpanded.Split('\n');
                  StringBuilder strBuilder = new StringBuilder();
                  foreach (string line in lines)
                  {
                      StringBuilder strBuilderLine = new StringBuilder(line.Trim());
                      // Stops at the first character that is not an underscore, so "a_b" and
                      // "_x_y" keep their inner underscores.
                      for (int i = 0; i < strBuilderLine.Length; i++)
                      {
                          if (strBuilderLine[i] != '_')
                          {
                              break;
                          }

                          // replace leading underscore with space
                          strBuilderLine[i] = ' ';
                      }

                      strBuilder.AppendLine(strBuilderLine.ToString());
                  }

                  srcExpanded = strBuilder.ToString();
              }

              return srcExpanded;
          }
      }

      #endregion

      #region Members

      /// <summary>
      /// Keyed by the Id attribute using the default case-sensitive comparer, unlike Packages.
      /// </summary>
      public Dictionary<string, SetupEntry> SetupEntries = new Dictionary<string, SetupEntry>();
      /// <summary>
      /// Maps a branch (the local name of a child of SetupPackages) to its product ids. Branch
      /// names are matched without regard to case.
      /// </summary>
      public Dictionary<string, List<string>> Packages = new Dictionary<string,List<string>>(StringComparer.OrdinalIgnoreCase);
      /// <summary>
      /// These four flags start as true and are changed only by SetupDefaults attributes. Setting
      /// Silent, Interactive or DownloadOnly to "1" switches the other two off.
      /// </summary>
      public bool GlobalHelp = true;
      public bool GlobalSilent = true;
      public bool GlobalInteractive = true;
      public bool GlobalDownloadOnly = true;
      /// <summary>
      /// Replaced only by a ProgramHelpSize value that parses as a "width,height" pair.
      /// </summary>
      public Size ProgramHelpSize = new Size(1024, 768);

      #endregion
      
      #region Url Properties
      public string ProgramHelpUrl;
      public string BackgroundImageUrl;
      public string DownloadStatUrl;
      public string LicenseUrl;
      #endregion

      #region LoadInstallerInfo methods

      /// <summary>
      /// With XmlResolver set to null, external DTDs and entities are not fetched. A missing file
      /// or malformed XML throws out of Load and is not caught here. Only LoadInstallerInfoHttp
      /// writes to errorText; the other paths report failure through a false return or an
      /// exception.
      /// </summary>
      public bool LoadInstallerInfoFile(string installerInfoFile, StringBuilder errorText)
      {
          XmlDocument installerDoc = new XmlDocument();
          installerDoc.XmlResolver = null;
          installerDoc.Load(installerInfoFile);
          return LoadInstallerInfoInternal(installerDoc, errorText);
      }

      /// <summary>
      /// Downloads the whole document as a string and parses it. Any exception from downloading,
      /// parsing or loading becomes a false return plus a fixed line appended to errorText.
      /// </summary>
      public bool LoadInstallerInfoHttp(string httpAddress, StringBuilder errorText)
      {
          bool retVal = false;

          using (WebClient client = new WebClient())
          {
              try
              {
                  string installerInfoData = client.DownloadString(httpAddress);
                  retVal = LoadInstallerInfoString(installerInfoData, errorText);
              }
              catch
              {
                  retVal = false;
                  errorText.AppendLine("Unable to obtain download information at this time");
              }
          }

          return retVal;
      }

      public bool LoadInstallerInfoString(string installerInfoString, StringBuilder errorText)
      {
          XmlDocument installerDoc = new XmlDocument();
          installerDoc.XmlResolver = null;
          installerDoc.LoadXml(installerInfoString);
          return LoadInstallerInfoInternal(installerDoc, errorText);
      }

      /// <summary>
      /// Returns false only when there is no SetupEntry element. That check comes after
      /// SetupDefaults have been applied, so a false return can still leave the Global flags
      /// changed.
      /// </summary>
      private bool LoadInstallerInfoInternal(XmlDocument installerDoc, StringBuilder errorText)
      {
          // strip variables from installer_info.xml
          VarExpander varExpander = new VarExpander();
          // GetElementsByTagName searches the whole document at any depth, so every Variables
          // section contributes, and an earlier definition of a name wins over a later one.
          XmlNodeList variableList = installerDoc.GetElementsByTagName("Variables");
          if (variableList != null && variableList.Count > 0)
          {
              foreach (XmlNode tmpNode in variableList)
              {
                  if (tmpNode.HasChildNodes)
                  {
                      // Get all variables
                      foreach (XmlNode variableNode in tmpNode.ChildNodes)
                      {
                          varExpander.AddVariable(variableNode.LocalName, variableNode.InnerText);
                      }
                  }
              }
          }

          // locate installation defaults and override as necessary
          XmlNodeList setupDefaults = installerDoc.GetElementsByTagName("SetupDefaults");
          if (setupDefaults != null && setupDefaults.Count > 0)
          {
              foreach (XmlNode xmlNode in setupDefaults)
              {
                  // Attributes are handled in document order, and each mode switches the others
                  // off, so the last mode set to "1" wins. For example, Silent="1" Interactive="1"
                  // ends with Interactive true and Silent and DownloadOnly false. Any value other
                  // than "1", such as "true", counts as false. A "0" does not switch the other
                  // modes back on.
                  foreach (XmlAttribute attrib in xmlNode.Attributes)
                  {
                      switch (attrib.LocalName)
                      {
                          case "Help":
                              this.GlobalHelp = (attrib.Value == "1");
                              break;
                          case "Silent":
                              this.GlobalSilent = (attrib.Value == "1");
                              if (this.GlobalSilent)
                              {
                                  this.GlobalDownloadOnly = this.GlobalInteractive = false;
                              }
                              break;
                          case "Interactive":
                              this.GlobalInteractive = (attrib.Value == "1");
                              if (this.GlobalInteractive)
                              {
                                  this.GlobalSilent = this.GlobalDownloadOnly = false;
                              }
                              break;
                          case "DownloadOnly":
                              this.GlobalDownloadOnly = (attrib.Value == "1");
                              if (this.GlobalDownloadOnly)
                              {
                                  this.GlobalSilent = this.GlobalInteractive = false;
                              }
                              break;
                          default:
                              break;
                      }
                  }
              }
          }

          // Without any SetupEntry the load stops here, and the sections below are not read.
          XmlNodeList setupEntryList = installerDoc.GetElementsByTagName("SetupEntry");
          if (setupEntryList == null || setupEntryList.Count == 0)
          {
              return false;
          }

          foreach (XmlNode setupEntryNode in setupEntryList)
          {
              // An entry with no child nodes is skipped entirely, even if it has attributes.
              if (setupEntryNode.HasChildNodes)
              {
                  SetupEntry setupEntry = new SetupEntry();

                  // obtain the attributes of the SetupEntry element
                  foreach (XmlAttribute attrib in setupEntryNode.Attributes)
                  {
                      // The try sits inside the loop, so an attribute that throws loses only its
                      // own value.
                      try
                      {
                          switch (attrib.LocalName)
                          {
                              case "Id":
                                  // Id is the only attribute not expanded, so any $(...) in it
                                  // stays literal in the dictionary key.
                                  setupEntry.Id = attrib.Value;
                                  break;

                              case "Name":
                                  setupEntry.Name = varExpander.GetExpansion(attrib.Value);
                                  break;

                              case "DisplayName":
                                  setupEntry.DisplayName = varExpander.GetExpansion(attrib.Value);
                                  break;

                              case "Version":
                                  setupEntry.Version = varExpander.GetExpansion(attrib.Value);
                                  break;

                              // For example, "2" sets 2, while "3", "-1" or "abc" leave
                              // Installable at 0.
                              case "Installable":
                                  int intInstallable = 0;
                                  var installable = varExpander.GetExpansion(attrib.Value);
                                  if (installable != null && installable.Length > 0)
                                  {
                                      if (int.TryParse(installable, out intInstallable) && 
                                          (intInstallable >= 0 && intInstallable <= 2))
                                      {
                                          setupEntry.Installable = intInstallable;
                                      }
                                  }
                                  break;

                              case "ThemeColor":
                                  setupEntry.ThemeColor = varExpander.GetExpansion(attrib.Value);
                                  break;

                              case "BuildVersion":
                                  setupEntry.BuildVersion = varExpander.GetExpansion(attrib.Value);
                                  break;

                              case "OSVersion":
                                  // new Version throws on empty text or on a single number such as
                                  // "10", because it needs at least major.minor. The catch below
                                  // absorbs the exception.
                                  setupEntry.OSVersion = new Version(varExpander.GetExpansion(attrib.Value));
                                  break;

                              case "OSVersionName":
                                  setupEntry.OSVersionName = varExpander.GetExpansion(attrib.Value);
                                  break;

                              case "VSVersion":
                                  setupEntry.VSVersion = new Version(varExpander.GetExpansion(attrib.Value));
                                  break;

                              case "VSVersionName":
                                  setupEntry.VSVersionName = varExpander.GetExpansion(attrib.Value);
                                  break;

                              default:
                                  break;
                          }
                      }
                      catch
                      {
                          // Continue to load other attributes
                      }
                  }

                  // obtain the child nodes of the SetupEntry element
                  foreach (XmlNode xmlNode in setupEntryNode.ChildNodes)
                  {
                      // The switch keys on each child's local name. Text and comment nodes have
                      // names that match no case, so they fall to the default.
                      var strInfo = xmlNode.InnerText;                     
                      int intValue = 0;
                      switch (xmlNode.LocalName)
                      {
                          case "ImageUrl":
                              setupEntry.ImageUrl = varExpander.GetExpansion(strInfo);
                              break;

                          case "MsiUrl":
                              setupEntry.MsiUrl = varExpander.GetExpansion(strInfo);
                              // The Size attribute is read raw, without expansion, and must parse
                              // as an int.
                              if(xmlNode.Attributes["Size"] != null && int.TryParse(xmlNode.Attributes["Size"].Value, out intValue))
                              {
                                  setupEntry.MsiSize = intValue;
                              }
                              break;

                            case "MsiUrl64":
                              setupEntry.MsiUrl64 = varExpander.GetExpansion(strInfo);
                              if(xmlNode.Attributes["Size"] != null && int.TryParse(xmlNode.Attributes["Size"].Value, out intValue))
                              {
                                  setupEntry.MsiSize64 = intValue;
                              }
                              break;

                          case "MsiUrlAlt":
                              setupEntry.MsiUrlAlt = varExpander.GetExpansion(strInfo);
                              if(xmlNode.Attributes["Size"] != null && int.TryParse(xmlNode.Attributes["Size"].Value, out intValue))
                              {
                                  setupEntry.MsiSizeAlt = intValue;
                              }
                              break;  

                          case "HelpUrl":
                              setupEntry.HelpUrl = varExpander.GetExpansion(strInfo);
                              if(xmlNode.Attributes["Size"] != null && int.TryParse(xmlNode.Attributes["Size"].Value, out intValue))
                              {
                                  setupEntry.HelpSize = intValue;
                              }
                              break;

                          case "Blurb":
                              // Blurb and AdImageUrl go through the trimming variant, so
                              // multi-line values get per-line trimming and the underscore
                              // handling.
                              setupEntry.Blurb = varExpander.GetExpansionWithTrim(strInfo);
                              break;

                          case "AdImageUrl":
                              setupEntry.AdImageUrl = varExpander.GetExpansionWithTrim(strInfo);
                              break;

                          default:
                              break;
                      }
                  }

                  // A repeated Id makes Dictionary.Add throw ArgumentException, and a missing Id
                  // makes it throw ArgumentNullException. Neither is caught in this method, so the
                  // load stops partway with earlier entries already added.
                  SetupEntries.Add(setupEntry.Id, setupEntry);
              }
          }

          // obtain the collection of child packages to download for product/sku
          setupEntryList = installerDoc.GetElementsByTagName("SetupPackages");
          if (setupEntryList != null && setupEntryList.Count > 0)
          {
              foreach (XmlNode sectionNode in setupEntryList)
              {
                  if (sectionNode.HasChildNodes)
                  {
                      foreach (XmlNode xmlNode in sectionNode.ChildNodes)
                      {
                          var productIDList = xmlNode.InnerText;
                          if (productIDList != null && productIDList.Length > 0)
                          {
                              // Splits on commas without trimming, so "A, B" gives "A" and " B",
                              // and "A,,B" keeps an empty id.
                              var productIds = productIDList.Split(',');
                              var branch = xmlNode.LocalName;

                              // When a later section names the same branch, the existing list is
                              // copied and only ids it does not already contain are appended,
                              // using case-sensitive List.Contains. For example, "A,B" then "B,C"
                              // gives [A, B, C]. A branch's first list is stored as split, so any
                              // repeats within it remain.
                              if (Packages.ContainsKey(branch))
                              {
                                  // only unique productIds must be added
                                  List<string> newProducts = new List<string>();
                                  newProducts.AddRange(Packages[branch]);
                                  foreach (var productId in productIds)
                                  {
                                      if (!newProducts.Contains(productId))
                                      {
                                          newProducts.Add(productId);
                                      }
                                  }
                                  Packages[branch] = newProducts;
                              }
                              else
                              {
                                  Packages.Add(branch, new List<string>(productIds));
                              }
                          }
                      }
                  }
              }
          }

          // acquire the Program Help URL node
          setupEntryList = installerDoc.GetElementsByTagName("ProgramHelp");
          if (setupEntryList != null && setupEntryList.Count > 0)
          {
              foreach (XmlNode sectionNode in setupEntryList)
              {
                  if (sectionNode.HasChildNodes)
                  {
                      foreach (XmlNode xmlNode in sectionNode.ChildNodes)
                      {
                          var strValue = xmlNode.InnerText;
                          // Empty values are skipped, so an empty element cannot clear an earlier
                          // setting. When a section appears more than once, the last non-empty
                          // value wins.
                          if (strValue != null && strValue.Length > 0)
                          {
                              switch (xmlNode.LocalName)
                              {
                                  case "ProgramHelpUrl":
                                      this.ProgramHelpUrl = varExpander.GetExpansion(strValue);
                                      break;

                                  case "ProgramHelpSize":
                                      // "800,600" gives 800x600, and int.TryParse also accepts
                                      // "800, 600". Text such as "800" or "a,600" leaves the
                                      // previous size.
                                      var strSize = strValue.Split(',');
                                      if (strSize != null && (strSize.Length == 2))
                                      {
                                          int w = 0;
                                          int h = 0;
                                          if (int.TryParse(strSize[0], out w) && int.TryParse(strSize[1], out h))
                                          {
                                              this.ProgramHelpSize = new Size(w, h);
                                          }
                                      }
                                      break;

                                  default:
                                      break;
                              }
                          }
                      }
                  }
              }
          }

          // acquire the Program Data nodes
          setupEntryList = installerDoc.GetElementsByTagName("ProgramData");
          if (setupEntryList != null && setupEntryList.Count > 0)
          {
              foreach (XmlNode sectionNode in setupEntryList)
              {
                  if (sectionNode.HasChildNodes)
                  {
                      foreach (XmlNode xmlNode in sectionNode.ChildNodes)
                      {
                          var strValue = xmlNode.InnerText;
                          if (strValue != null && strValue.Length > 0)
                          {
                              switch (xmlNode.LocalName)
                              {
                                  case "BackgroundImageUrl":
                                      this.BackgroundImageUrl = varExpander.GetExpansion(strValue);
                                      break;

                                  case "DownloadStatUrl":
                                      this.DownloadStatUrl = varExpander.GetExpansion(strValue);
                                        break;

                                  case "LicenseUrl":
                                      this.LicenseUrl = varExpander.GetExpansion(strValue);
                                        break;

                                  default:
                                      break;
                              }
                          }
                      }
                  }
              }
          }

          // Reached whenever at least one SetupEntry element exists, even if every entry was
          // skipped for having no children.
          return true;
      }

      #endregion  // LoadInstallerInfo methods
  }
}
