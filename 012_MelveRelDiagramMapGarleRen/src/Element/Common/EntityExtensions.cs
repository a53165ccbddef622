/*
 * Reads and writes settings in a tree of EntityDefinition nodes, each with a Name, a string Value
 * and a child Entities collection. Write helpers turn a value into a string and append a new child
 * node, usually returning it. Read helpers take the first child whose Name matches and parse its
 * Value, falling back to a default when the child is missing or unparsable. Many overloads on an
 * EntityDefinition just forward to the same operation on its Entities collection. Writing the same
 * name twice adds two nodes, and reads then see only the first one.
 */
using System.Linq;
using MelveRel.DiagramMap.Core.Common;

namespace MelveRel.DiagramMap.GarleRen.Element.Common
{
    internal static class EntityExtensions
    {
       
        #region CreateEntity ------------------------

        /// <summary> 在 entity 下创建子节点 </summary>
        public static EntityDefinition CreateEntity(this EntityDefinition entity, string name)
        {
            // The new child uses name as both its Name and its Value. A null or empty name adds
            // nothing, and the method returns null.
            EntityDefinition entityNode = null;
            if (!string.IsNullOrEmpty(name))
            {
                entityNode = new EntityDefinition(name, name);
                entity.Entities.Add(entityNode);
            }

            return entityNode;
        }

        /// <summary> 在 entities 中创建子节点 </summary>
        public static EntityDefinition CreateEntity(this EntityDefinition.Collection entities, string name)
        {
            // Follows the same rule as above; a null collection also yields null.
            EntityDefinition node = null;
            if (entities != null && !string.IsNullOrEmpty(name))
            {
                node = new EntityDefinition(name, name);
                entities.Add(node);
            }

            return node;
        }

        #endregion CreateEntity ----

        #region IsNullOrEmpty -----------------------

        /// <summary>
        /// Only children count here: a node that has a Value but no children is still empty.
        /// </summary>
        public static bool IsNullOrEmpty(this EntityDefinition entity)
        {
            return entity == null || entity.Entities.Count <= 0;
        }

        #endregion IsNullOrEmpty


        #region ReadEntity ---------------------------

        /// <summary>
        /// Returns the first child whose Name matches by ordinal string equality, or null when none
        /// matches.
        /// </summary>
        public static EntityDefinition ReadEntity(this EntityDefinition.Collection entities, string name)
        {
            return entities.FirstOrDefault(e => e.Name == name);
        }

        public static EntityDefinition ReadEntity(this EntityDefinition entity, string name)
        {
            return entity.Entities.FirstOrDefault(e => e.Name == name);
        }

        #endregion ReadEntity ------------------------



        #region ReadEnum ---------------------

        /// <summary>
        /// A missing name gives default(T), the enum's zero value. A present value that Enum.Parse
        /// cannot read makes it throw. The overload that takes defaultValue uses TryParse instead.
        /// </summary>
        public static T ReadEnum<T>(this EntityDefinition.Collection entities, string name) where T : struct
        {
            var entity = entities.FirstOrDefault(e => e.Name == name);
            if (entity != null)
            {
                var str = entity.Value;
                return (T)System.Enum.Parse(typeof(T), str);
            }

            return default(T);
        }

        public static T ReadEnum<T>(this EntityDefinition entity, string name) where T : struct
        {
            return ReadEnum<T>(entity.Entities, name);
        }

        public static T ReadEnum<T>(this EntityDefinition entity, string name, T defaultValue) where T : struct
        {
            return ReadEnum<T>(entity.Entities, name, defaultValue);
        }
        #endregion ReadEnum -----------

        #region ReadFloat ---------------------------

        /// <summary>
        /// A missing node, or a value that float.TryParse rejects, gives defaultValue. Parsing uses
        /// the current culture, as does the ToString used by the writers.
        /// </summary>
        public static float ReadFloat(this EntityDefinition.Collection entities, string name, float defaultValue = 0)
        {
            float value;
            var entity = entities.FirstOrDefault(e => e.Name == name);
            if (entity == null || !float.TryParse(entity.Value, out value)) value = defaultValue;

            return value;
        }

        public static float ReadFloat(this EntityDefinition entity, string name, float defaultValue = 0)
        {
            return ReadFloat(entity.Entities, name, defaultValue);
        }

        #endregion ReadFloat -----------------------


        #region Write -----------------

        /// <summary> 在 entity 中添加实体信息 </summary>
        public static void Write(this EntityDefinition entity, EntityDefinition data)
        {
            entity.Entities.Add(data);
        }

        #region Generic

        /// <summary>
        /// The node's Value comes from value.ToString(): an enum writes its member name, which
        /// ReadEnum can parse back. The null guard keeps Value non-null.
        /// </summary>
        public static EntityDefinition Write<T>(this EntityDefinition.Collection entities, string name, T value) where T : struct
        {
            var str = value.ToString();
            if (str == null) str = string.Empty;
            var info = new EntityDefinition(name, str);
            entities.Add(info);

            return info;
        }

        public static EntityDefinition Write<T>(this EntityDefinition entity, string name, T value) where T : struct
        {
            return Write<T>(entity.Entities, name, value);
        }

        #endregion Generic

        #region Int

        /// <summary>
        /// For int arguments the compiler chooses this overload over the generic one, because a
        /// non-generic match is preferred.
        /// </summary>
        public static EntityDefinition Write(this EntityDefinition.Collection entities, string name, int value)
        {
            var info = new EntityDefinition(name, value.ToString());
            entities.Add(info);

            return info;
        }

        public static EntityDefinition Write(this EntityDefinition entity, string name, int value)
        {
            return Write(entity.Entities, name, value);
        }

        #endregion Int

        #region String

        /// <summary>
        /// Stores the string as both Name and Value, like CreateEntity but without the empty-name
        /// check.
        /// </summary>
        public static EntityDefinition Write(this EntityDefinition.Collection entities, string nameAndValue)
        {
            var info = new EntityDefinition(nameAndValue, nameAndValue);
            entities.Add(info);

            return info;
        }

        public static EntityDefinition Write(this EntityDefinition entity, string nameAndValue)
        {
            return Write(entity.Entities, nameAndValue);
        }

        /// <summary>
        /// Because value is typed string, this call resolves to the collection-level string
        /// overload, so null or empty values are skipped unless isMandatory is set. The object
        /// overload behaves differently and writes empty strings.
        /// </summary>
        public static void Write(this EntityDefinition entity, string name, string value, bool isMandatory = false)
        {
            Write(entity.Entities, name, value, isMandatory);
        }

        #endregion String

        #region Object

        /// <summary>
        /// When value is null and isMandatory is false, nothing is written and null is returned.
        /// When isMandatory is set, a null value is stored as an empty string.
        /// </summary>
        public static EntityDefinition Write(this EntityDefinition.Collection entities, string name, object value, bool isMandatory = false)
        {
            EntityDefinition info = null;
            if (value != null || isMandatory)
            {
                var valueString = value?.ToString();
                if (valueString == null) valueString = string.Empty;
                info = new EntityDefinition(name, valueString);
                entities.Add(info);
            }

            return info;
        }



        public static EntityDefinition Write(this EntityDefinition entity, string name, object value, bool isMandatory = false)
        {
            return Write(entity.Entities, name, value, isMandatory);
        }

        #endregion Object

        #endregion Write

        #region Read -----------------

        #region string

        public static string ReadString(this EntityDefinition entity, string name,bool isTemplate, string defaultValue = null)
        {
            return entity.Entities.ReadString(name, isTemplate ,defaultValue);
        }

        #endregion string

        #region Enum

        /// <summary>
        /// Null, empty or unparsable values all fall back to defaultValue. Enum.TryParse here is
        /// case-sensitive and also accepts numeric strings.
        /// </summary>
        public static T ReadEnum<T>(this EntityDefinition.Collection entities, string name, T defaultValue) where T : struct
        {
            T enumValue;
            var entity = entities.FirstOrDefault(e => e.Name == name);
            var str = entity?.Value;
            if (string.IsNullOrEmpty(str) || !System.Enum.TryParse(str, out enumValue)) enumValue = defaultValue;

            return enumValue;
        }

        #endregion Enum

        #region double

        /// <summary>
        /// value starts as defaultValue, and the callback replaces it only when the found node's
        /// Value parses as a double.
        /// </summary>
        public static double ReadDouble(this EntityDefinition.Collection entities, string name,bool isTemplate, double defaultValue = 0)
        {
            var value = defaultValue;
            CommonFun.ReadValueFrom(entities, name, s =>
            {
                double r;
                if (double.TryParse(s.Value, out r)) value = r;
            }, !isTemplate);

            return value;
        }



        #endregion double

        #endregion Read

        #region OldCode ----------

        /// <summary>
        /// bool.ToString writes "True" or "False", which bool.TryParse can read back.
        /// </summary>
        public static void Write(this EntityDefinition.Collection entities, string name, bool value)
        {
            entities.Add(new EntityDefinition(name, value.ToString()));
        }

        /// <summary>
        /// A null or empty value is skipped unless isMandatory is set, in which case it is stored
        /// as given, possibly null. The created node is not returned.
        /// </summary>
        public static void Write(this EntityDefinition.Collection entities, string name, string value, bool isMandatory = false)
        {
            EntityDefinition info = null;
            if (!string.IsNullOrEmpty(value) || isMandatory)
            {
                info = new EntityDefinition(name, value);
                entities.Add(info);
            }
        }

        #endregion OldCode ----
    }
}
