using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Reflection;

namespace Brisalin.LANLEVO.PRD.Basics.Library
{
    /// <summary>
    /// 数据转换
    /// </summary>
    public static class DataConvert
    {
        /// <summary>
        /// 将数据行转换为实体：与列名同名（不区分大小写）的属性取该列的值，
        /// 没有对应列或值为空的属性保持默认值
        /// </summary>
        /// <typeparam name="T">实体类型</typeparam>
        /// <param name="dr">数据行</param>
        /// <returns>实体</returns>
        public static T DataRowConvertToObject<T>(DataRow dr) where T : new()
        {
            T entity = new T();
            DataColumnCollection columns = dr.Table.Columns;
            foreach (PropertyInfo property in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // Only writable public instance properties whose name matches a column are set.
                // Both Contains and the row indexer match names without regard to case.
                if (!property.CanWrite || !columns.Contains(property.Name))
                {
                    continue;
                }
                object value = dr[property.Name];
                if (value == DBNull.Value)
                {
                    continue;
                }
                // For a Nullable<T> property the value is converted to T, and a boxed T can be
                // assigned to the T? property.
                Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                if (type.IsEnum)
                {
                    // Enum properties read the column as an integer, e.g. 1 in an IsReFire column
                    // gives GoodsGrade.RefireingGoods. Enum.ToObject does not check the number, so
                    // a value with no member is stored as it is.
                    value = Enum.ToObject(type, Convert.ToInt32(value, CultureInfo.InvariantCulture));
                }
                else if (!type.IsInstanceOfType(value))
                {
                    // Other mismatched types are converted with the invariant culture. A decimal
                    // 2.5 for an int property becomes 2, and a value that is out of range or
                    // cannot be converted throws.
                    value = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                }
                property.SetValue(entity, value, null);
            }
            return entity;
        }

        /// <summary>
        /// 将数据表的各行转换为实体列表
        /// </summary>
        /// <typeparam name="T">实体类型</typeparam>
        /// <param name="dt">数据表</param>
        /// <returns>实体列表</returns>
        public static List<T> TableConvertToObject<T>(DataTable dt) where T : new()
        {
            List<T> list = new List<T>();
            foreach (DataRow dr in dt.Rows)
            {
                // An empty table gives an empty list, never null.
                list.Add(DataRowConvertToObject<T>(dr));
            }
            return list;
        }

        /// <summary>
        /// 将数组转换为SQL的in条件用的字符串（以逗号连接，如 1,2,3）
        /// </summary>
        /// <typeparam name="T">元素类型</typeparam>
        /// <param name="list">数组</param>
        /// <returns>以逗号连接的字符串</returns>
        public static string ConvertListToSqlInWhere<T>(T[] list)
        {
            // Elements are written with ToString and not quoted, e.g. {1,2,3} gives 1,2,3. An
            // empty array gives an empty string, and a null array throws ArgumentNullException.
            return string.Join(",", list);
        }
    }
}
