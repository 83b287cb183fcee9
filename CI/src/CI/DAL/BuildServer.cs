/*
 * Maps build server rows to a plain class and back, and passes each method's optional connection
 * on to Database.Call along with the delegate that does the work. Reads project rows into new
 * BuildServer objects, and writes build entity objects that are submitted through the context
 * given to the delegate. Deletion is soft: Remove sets IsDeleted and reuses SaveChanges, and
 * GetList hides such rows, while Get still finds them by id.
 */
using Database = CI.Shared.Database;

namespace CI.DAL {
    using System.Collections.Generic;
    using System.Linq;

    public class BuildServer {
        public int ServerId { get; set; }

        public bool IsDeleted { get; set; }

        public string Name { get; set; }

        public string Url { get; set; }

        public string StreamingUrl { get; set; }

        public string ArtifactsSharePath { get; set; }

        /// <summary>
        /// Returns only servers not flagged as deleted, ordered by name. The projection builds DAL
        /// objects, so callers never hold context entities.
        /// </summary>
        public static List<BuildServer> GetList(System.Data.IDbConnection conn = null) {
            return Database.Call(delegate(CIContext db) {
                return db.BuildServers.Where(bs => !bs.IsDeleted)
                    .OrderBy(bs => bs.Name)
                    .Select(bs => new BuildServer {
                        ServerId = bs.ServerId,
                        IsDeleted = bs.IsDeleted,
                        Name = bs.Name,
                        Url = bs.Url,
                        StreamingUrl = bs.StreamingUrl,
                        ArtifactsSharePath = bs.ArtifactsSharePath})
                    .ToList();
            }, conn);
        }

        /// <summary>
        /// Unlike GetList, this does not filter on IsDeleted, so a soft-deleted server is still
        /// returned. It returns null when no row has the id.
        /// </summary>
        public static BuildServer Get(int id, System.Data.IDbConnection conn = null) {
            return Database.Call(delegate(CIContext db) {
                return db.BuildServers.Where(bs => bs.ServerId == id)
                    .Select(bs => new BuildServer {
                        ServerId = bs.ServerId,
                        IsDeleted = bs.IsDeleted,
                        Name = bs.Name,
                        Url = bs.Url,
                        StreamingUrl = bs.StreamingUrl,
                        ArtifactsSharePath = bs.ArtifactsSharePath})
                    .FirstOrDefault();
            }, conn);
        }

        public static void Add(BuildServer buildServer, System.Data.IDbConnection conn = null) {
            Database.Call(delegate(CIContext db) {
                // ServerId is not copied, so the inserted row gets its key from the database
                // rather than from the caller's object.
                Entities.BuildServer bs = new Entities.BuildServer {
                    Name = buildServer.Name,
                    IsDeleted = buildServer.IsDeleted,
                    Url = buildServer.Url,
                    StreamingUrl = buildServer.StreamingUrl,
                    ArtifactsSharePath = buildServer.ArtifactsSharePath };
                db.BuildServers.InsertOnSubmit(bs);
                db.SubmitChanges();
                // The key is read back from the entity after the submit, so the caller's object
                // can be passed to SaveChanges or Remove afterwards.
                buildServer.ServerId = bs.ServerId;
            }, conn);
        }

        public static void SaveChanges(BuildServer buildServer, System.Data.IDbConnection conn = null) {
            Database.Call(delegate(CIContext db) {
                // Attaching with the second argument true marks the new entity as modified.
                // SubmitChanges then writes every mapped column for that ServerId without loading
                // the row first, so a stale object overwrites newer values.
                db.BuildServers.Attach(new Entities.BuildServer {
                    ServerId = buildServer.ServerId,
                    IsDeleted = buildServer.IsDeleted,
                    Name = buildServer.Name,
                    Url = buildServer.Url,
                    StreamingUrl = buildServer.StreamingUrl,
                    ArtifactsSharePath = buildServer.ArtifactsSharePath }, true);
                db.SubmitChanges();
            }, conn);
        }

        public static void Remove(BuildServer buildServer, System.Data.IDbConnection conn = null) {
            // The caller's object is changed before the save, so it shows IsDeleted as true even
            // if the save then throws.
            buildServer.IsDeleted = true;
            SaveChanges(buildServer, conn);
        }
    }
}
