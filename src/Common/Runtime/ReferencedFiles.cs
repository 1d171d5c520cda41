/*
 * Turns the file references that PanelSerializer reads from a panel file into absolute paths. Each
 * public method collects the raw names, then sends each name through the private GetAbsolutePath
 * overloads. Those overloads split the panel file's directory into trimmed parts and resolve each
 * name against those parts. GetReferencedFiles returns the database files and rewrites the
 * caller's refPanels list in place, while GetReferencedPanelFiles returns only the referenced
 * panels.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Vector.CANalyzer.Panels.Common;

namespace Vector.CANalyzer.Panels.Runtime
{
  public class ReferencedFiles
  {
    public static List<String> GetReferencedFiles(String panelfile, ref List<String> refPanels)
    {
      IList<GeneralError> paError = new List<GeneralError>(5);
      List<String> databasefiles = new List<String>(5);

      PanelSerializer.GetReferencedFiles(panelfile, ref paError, ref databasefiles, ref refPanels);

      for (int i = 0; i < databasefiles.Count; i++)
        databasefiles[i] = GetAbsolutePath(databasefiles[i], panelfile);

      for (int i = 0; i < refPanels.Count; i++)
        refPanels[i] = GetAbsolutePath(refPanels[i], panelfile);

      return databasefiles;
    }

    public static List<String> GetReferencedPanelFiles(String panelfile)
    {
      IList<GeneralError> paError = new List<GeneralError>(5);
      List<String> refPanels = new List<String>(5);

      // A missing panel file yields an empty list rather than a call into the serializer.
      if (File.Exists(panelfile))
      {
        PanelSerializer.GetReferencedPanelFiles(panelfile, ref paError, ref refPanels);

        GetAbsolutePath(ref refPanels, panelfile);
      }

      return refPanels;
    }

    private static String GetAbsolutePath(String relativeFilename, String absoluteTo)
    {
      // Stays empty if any step throws, so a failed conversion returns "".
      String result = "";

      try
      {
        relativeFilename = relativeFilename.Trim();
        if (relativeFilename == "")
          return "";

        absoluteTo = absoluteTo.Trim();
        // With no base path, the trimmed name is returned unchanged.
        if (absoluteTo == "")
          return relativeFilename;

        String dirForAbsoluteTo = Path.GetDirectoryName(absoluteTo);
        char charSeparator = Path.DirectorySeparatorChar;
        String[] dirs = dirForAbsoluteTo.Split(charSeparator);

        for (int i = 0; i < dirs.Length; i++)
          dirs[i] = dirs[i].Trim();

        result = GetAbsolutePath(relativeFilename, ref dirs);
      }
      catch (Exception)
      { }

      return result;
    }

    private static void GetAbsolutePath(ref List<String> filenameList, String absoluteTo)
    {
      // Entries are trimmed first, so if absoluteTo is blank or an exception stops the loop, the
      // rest of the list keeps its trimmed relative names.
      try
      {
        for (int i = 0; i < filenameList.Count; i++)
          filenameList[i] = filenameList[i].Trim();

        absoluteTo = absoluteTo.Trim();
        if (absoluteTo == "")
          return;

        String dirForAbsoluteTo = Path.GetDirectoryName(absoluteTo);
        char charSeparator = Path.DirectorySeparatorChar;
        String[] dirs = dirForAbsoluteTo.Split(charSeparator);

        for (int i = 0; i < dirs.Length; i++)
          dirs[i] = dirs[i].Trim();

        for (int i = 0; i < filenameList.Count; i++)
          filenameList[i] = GetAbsolutePath(filenameList[i], ref dirs);
      }
      catch (Exception)
      { }
    }

    private static String GetAbsolutePath(String relativeFilename, ref String[] baseDirs)
    {
      String relativeFilenameWithoutFilename = Path.GetDirectoryName(relativeFilename);
      String filename = Path.GetFileName(relativeFilename);
      char charSeparator = Path.DirectorySeparatorChar;
      char volSeperator = Path.VolumeSeparatorChar;

      String[] relativeFilenameSubDirs = relativeFilenameWithoutFilename.Split(charSeparator);

      for (int i = 0; i < relativeFilenameSubDirs.Length; i++)
        relativeFilenameSubDirs[i] = relativeFilenameSubDirs[i].Trim();

      // Names that are rooted, or whose first directory part holds a volume separator, are already
      // absolute and are returned unchanged.
      if (Path.IsPathRooted(relativeFilename) || (relativeFilenameSubDirs.Length > 0 && relativeFilenameSubDirs[0].LastIndexOf(volSeperator) >= 0))
        return relativeFilename;

      // Walking the relative parts from last to first, each ".." drops one trailing base directory
      // and every other part is put in front of the file name. For example, base parts
      // {"C:","Panels","Sub"} and "..\db\a.dbc" give "db\a.dbc", then subDirPath 1, then
      // "C:\Panels\db\a.dbc".
      int subDirPath = baseDirs.Length - 1;
      for (int i = relativeFilenameSubDirs.Length - 1; i >= 0; i--)
      {
        if (String.Compare(relativeFilenameSubDirs[i], "..", true) == 0) // relative Path
        {
          subDirPath--;
        }
        else if (relativeFilenameSubDirs[i] != "") // For directory names with more than one "\"
        {
          filename = relativeFilenameSubDirs[i] + charSeparator + filename;
        }
      }

      // Copy absolute base path
      for (; subDirPath >= 0; subDirPath--)
        filename = baseDirs[subDirPath] + charSeparator + filename;

      return filename;
    }
  }
}
