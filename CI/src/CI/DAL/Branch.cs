/*
 * Plain data holder linking a reference, project and branch id with an integer time value.
 */
using CI.DAL.TaskSettings;
using Database = CI.Shared.Database;

namespace CI.DAL
{
  public class Branch
  {
    public int RefId { get; set; }

    public int ProjectId { get; set; }

    public int BranchId { get; set; }

    public int Time { get; set; }
  }
}
