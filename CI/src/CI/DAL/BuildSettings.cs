/*
 * Stores each version of a project's build settings as a new history row with its tasks, and reads
 * back the newest one. Save inserts the settings row first, inside a serializable transaction
 * scope, then stamps its generated HistoryId on each task before BuildTask.Save inserts it on the
 * same connection. GetLast picks the highest HistoryId for the project and loads the tasks tied to
 * it in a second query. The sub-project directory map travels through the database as text via
 * SubProjectsDirectoriesText.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using CI.DAL.TaskSettings;
using Database = CI.Shared.Database;
using CI.Shared;
using System.Transactions;

namespace CI.DAL
{  
  /// <summary>
  /// Lets the data contract serializer recognize these types wherever they appear in a serialized
  /// BuildSettings graph, such as the values held in BuildTask.TypeSettings.
  /// </summary>
  [KnownType(typeof(VS2003Settings))]
  [KnownType(typeof(VS2005Settings))]
  [KnownType(typeof(VS2008Settings))]
  [KnownType(typeof(MSTestSettings))]
  [KnownType(typeof(NUnitSettings))]
  [KnownType(typeof(AspNet2_0Settings))]
  [KnownType(typeof(StaticDataSettings))]
  [KnownType(typeof(CustomSettings))]
  [DataContract]
  public class BuildSettings
  {
    private Dictionary<int, string> subProjectsDirectories = new Dictionary<int, string>();

    [DataMember]
    public int HistoryId { get; set; }

    [DataMember]
    public int ProjectId { get; set; }

    [DataMember]
    public VersionControlType VersionControlType { get; set; }

    [DataMember]
    public string VersionControlUrl { get; set; }

    [DataMember]
    public string VersionControlUserName { get; set; }

    [DataMember]
    public string VersionControlPassword { get; set; }

    [DataMember]
    public BuildTask[] BuildTasks { get; set; }
    
    internal string SubProjectsDirectoriesText
    {
      get
      {
        // The public setter can store null; this turns that into empty text instead of failing.
        if (SubProjectsDirectories == null)
          return string.Empty;
        StringBuilder str = new StringBuilder();
        // KeyValuePair.ToString renders an entry as "[key, value]", so {3: "lib", 5: "tools"}
        // becomes "[3, lib][5, tools]".
        foreach (KeyValuePair<int, string> item in this.SubProjectsDirectories)
          str.Append(item.ToString());
        return str.ToString();
      }
      set
      {
        // Splitting "[3, lib][5, tools]" on both brackets yields "", "3, lib", "", "5, tools", "".
        // Only the pieces containing a comma are kept.
        string[] split = value.Split(new char[] { '[', ']' });
        // The id is the text before the first comma, and the directory starts two characters after
        // it, skipping ", ". A duplicate id makes Add throw, and empty text yields an empty map.
        var entries = split.Where(p => p.Contains(',')).Select(p => new { ProjectId = int.Parse(p.Substring(0, p.IndexOf(','))), Directory = p.Substring(p.IndexOf(',') + 2) });
        SubProjectsDirectories = new Dictionary<int, string>();
        foreach (var item in entries)
          SubProjectsDirectories.Add(item.ProjectId, item.Directory);
      }
    }

    [DataMember]
    public Dictionary<int, string> SubProjectsDirectories
    {
      get { return subProjectsDirectories; }
      set { this.subProjectsDirectories = value; }
    }

    [DataMember]
    public int Time { get; set; }

    public static BuildSettings GetLast(int projectId, System.Data.IDbConnection conn = null)
    {
      return Database.Call(delegate(CIContext db)
      {
        // The setter of SubProjectsDirectoriesText runs while each projected object is built,
        // parsing the trimmed column into the dictionary.
        var buildSettings = db.BuildSettingsHistories
          .Where(bs => bs.ProjectId == projectId)
          .OrderByDescending(bs => bs.HistoryId)
          .Select(bs => new BuildSettings
          {
            HistoryId = bs.HistoryId,
            ProjectId = bs.ProjectId,
            VersionControlType = Enum<VersionControlType>.FromValue(bs.VersionControlType, VersionControlType.Subversion),
            VersionControlUrl = bs.VersionControlUrl,
            VersionControlUserName = bs.VersionControlUserName,
            VersionControlPassword = bs.VersionControlPassword,
            SubProjectsDirectoriesText = bs.SubProjectsDirectories.Trim(),
            Time = bs.Time
          })
          .FirstOrDefault();
        
        // When the project has no saved settings, the method returns null with BuildTasks unset.
        if (buildSettings != null)
        {
          // Each task's settings text is trimmed and parsed according to the same task type that
          // is stored in TaskType.
          buildSettings.BuildTasks = (from bt in db.BuildTaskHistories
                                      where bt.BuildSettingsHistoryId == buildSettings.HistoryId
                                      select new BuildTask
                                      {   
                                        TaskId = bt.TaskId,
                                        BuildSettingsHistoryId = bt.BuildSettingsHistoryId,
                                        TaskType = Enum<BuildTaskTypeEnum>.FromValue(bt.TaskType, BuildTaskTypeEnum.StaticData),
                                        TypeSettings = TaskSettings.TaskSettings.Parse(Enum<BuildTaskTypeEnum>.FromValue(bt.TaskType, BuildTaskTypeEnum.StaticData), bt.TypeSettings.Trim())
                                      }).ToArray();
        }
        return buildSettings;
      }, conn);
    }

    public static void Save(BuildSettings buildSettings, System.Data.IDbConnection conn)
    {
      Database.Call(delegate(CIContext db)
      {
        // Required joins any ambient transaction. If none exists, the scope starts a new one at
        // serializable isolation.
        var options = new TransactionOptions { IsolationLevel = System.Transactions.IsolationLevel.Serializable };
        using (var txn = new TransactionScope(TransactionScopeOption.Required, options))
        {
          // Time comes from the current UTC clock, not from the caller's object, and
          // buildSettings.Time is not updated.
          Entities.BuildSettingsHistory buildSettingsHistory = new Entities.BuildSettingsHistory
          {
            ProjectId = buildSettings.ProjectId,
            VersionControlType = (int)buildSettings.VersionControlType,
            VersionControlUrl = buildSettings.VersionControlUrl,
            VersionControlUserName = buildSettings.VersionControlUserName,
            VersionControlPassword = buildSettings.VersionControlPassword,
            SubProjectsDirectories = buildSettings.SubProjectsDirectoriesText,
            Time = UnixDateTime.DateTimeToSeconds(DateTime.UtcNow)
          };
          db.BuildSettingsHistories.InsertOnSubmit(buildSettingsHistory);
          // The submit must happen before the loop, because the tasks need the generated HistoryId
          // as their foreign key.
          db.SubmitChanges();
          buildSettings.HistoryId = buildSettingsHistory.HistoryId;

          foreach (var buildTask in buildSettings.BuildTasks)
          {
            buildTask.BuildSettingsHistoryId = buildSettings.HistoryId;
            // Passing db.Connection makes the task inserts use this context's connection inside
            // the same scope.
            BuildTask.Save(buildTask, db.Connection);
          }

          // If any insert throws, Complete is skipped and disposing the scope rolls back the
          // settings row and the tasks.
          txn.Complete();
        }
      }, conn);
    }
  }
}
