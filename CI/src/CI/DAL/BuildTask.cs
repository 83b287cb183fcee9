/*
 * Holds one build step of a saved settings version and inserts it as a new task history row. The
 * settings object is stored as its string form, and the generated TaskId is written back
 * afterwards.
 */
using CI.DAL.TaskSettings;
using Database = CI.Shared.Database;
using System.Runtime.Serialization;

namespace CI.DAL
{
  [DataContract]
  public class BuildTask
  {
    [DataMember]
    public int TaskId { get; set; }

    [DataMember]
    public int BuildSettingsHistoryId { get; set; }

    [DataMember]
    public BuildTaskTypeEnum TaskType { get; set; }

    [DataMember]
    public TaskSettings.TaskSettings TypeSettings { get; set; }

    /// <summary>
    /// BuildSettingsHistoryId must be set first, as BuildSettings.Save does. Null TypeSettings are
    /// stored as an empty string.
    /// </summary>
    public static void Save(BuildTask buildTask, System.Data.IDbConnection conn)
    {
      Database.Call(delegate(CIContext db)
      {
        Entities.BuildTaskHistory buildTaskHistory = new Entities.BuildTaskHistory
        {
          BuildSettingsHistoryId = buildTask.BuildSettingsHistoryId,
          TaskType = (int)buildTask.TaskType,
          TypeSettings = buildTask.TypeSettings != null ? buildTask.TypeSettings.ToString() : string.Empty
        };
        db.BuildTaskHistories.InsertOnSubmit(buildTaskHistory);
        db.SubmitChanges();
        buildTask.TaskId = buildTaskHistory.TaskId;
      }, conn);
    }
  }
}
