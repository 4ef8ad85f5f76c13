/*
 * A Spring row mapper that builds T from each row through a DynamicBuilder created on the first
 * call, and that can page on the client. With Limit above 0, the call for row 0 reads past Start
 * rows, and the mapper moves the reader to its next result once Start+Limit rows are consumed. The
 * skipped count persists between calls, so an instance serves one query only.
 */
using System.Data;
using Spring.Data.Generic;

namespace Framework.Impl.Dao
{
    /// <summary>
    /// 实现分页限制
    /// </summary>
    public class GenericRowMapper<T> : IRowMapper<T>
    {
        private DynamicBuilder mapper;
        private int skipped;
        private int start;
        public int Start
        {
            get { return start; }
            set { start = value; }
        }

        private int limit;
        public int Limit
        {
            get { return limit; }
            set { limit = value; }
        }
        
        #region IRowMapper<T> 成员

        public T MapRow(IDataReader reader, int rowNum)
        {
            if (mapper == null)
                this.mapper = DynamicBuilder.CreateBuilder(typeof(T), reader);

            // For Start 20 and Limit 5, row 0 reads 20 times to reach row 20 and skipped becomes
            // 21. Rows 20 to 24 are then built, and on the fifth call 4+21 reaches 25, so the
            // reader moves past this result set.
            if (this.Limit > 0)
            {
                if (rowNum == 0)
                {
                    while (skipped < this.Start)
                    {
                        // If the reader runs out while skipping, default(T) is returned for this
                        // row.
                        if (!reader.Read())
                            return default(T);
                        skipped++;
                    }
                    // Counts the current row as well, so rowNum+skipped is the number of rows
                    // consumed so far.
                    skipped++;
                }
                T item = (T)mapper.Build(reader);

                if (rowNum + skipped >= this.Start + this.Limit)
                    reader.NextResult();
                return item;
            }

            return (T)mapper.Build(reader);
        }

        #endregion
    }
}
