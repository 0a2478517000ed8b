using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using LiteDB;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace EvleVik.Helpers
{
    /// <summary>
    /// The app's local database: one collection per entity type, named after the type. The file is
    /// opened for each call only, so it can be attached to an e-mail between calls.
    /// </summary>
    public static class LiteDbHelper
    {
        private static readonly object Sync = new object();

        /// <summary>
        /// Members marked [JsonIgnore] are view state and are not stored either.
        /// </summary>
        private static readonly Lazy<BsonMapper> Mapper = new Lazy<BsonMapper>(() => new BsonMapper
        {
            ResolveMember = (type, memberInfo, member) =>
            {
                if (memberInfo.GetCustomAttribute<JsonIgnoreAttribute>() != null)
                    member.FieldName = null;
            }
        });

        public static string DatabasePath => Path.Combine(FileSystem.AppDataDirectory, "evlevik.db");

        public static List<T> FindAll<T>() where T : ILiteDbEntity<Guid>
            => Run<T, List<T>>(collection => collection.FindAll().ToList());

        public static void Insert<T>(T entity) where T : ILiteDbEntity<Guid>
        {
            if (entity.Id == Guid.Empty)
                entity.Id = Guid.NewGuid();
            Run<T, bool>(collection => { collection.Insert(entity); return true; });
        }

        /// <summary>
        /// Returns false when no record has the entity's Id.
        /// </summary>
        public static bool Update<T>(T entity) where T : ILiteDbEntity<Guid>
            => Run<T, bool>(collection => collection.Update(entity));

        public static bool Delete<T>(Guid id) where T : ILiteDbEntity<Guid>
            => Run<T, bool>(collection => collection.Delete(id));

        private static TResult Run<T, TResult>(Func<ILiteCollection<T>, TResult> action)
        {
            lock (Sync)
            {
                // A missing folder would make LiteDB fail to create the file.
                Directory.CreateDirectory(Path.GetDirectoryName(DatabasePath));
                using var database = new LiteDatabase(DatabasePath, Mapper.Value);
                return action(database.GetCollection<T>(typeof(T).Name));
            }
        }
    }
}
