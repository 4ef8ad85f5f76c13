/*
 * Maps each data-reader row to an object of a given type through a builder created on the first
 * call, with optional paging. When Limit is positive, the call for row zero first reads past Start
 * rows. The call that reaches Start plus Limit rows moves the reader to its next result set.
 */
using System;
using System.Data;
using Spring.Data;
using NHibernate.Proxy;

namespace Framework.Impl.Dao
{
    public class ClassicRowMapper : IRowMapper
    {
        DynamicBuilder mapper;
        Type type;

        int start
        {
            get;
            set;
        }

        int limit
        {
            get;
            set;
        }

        /// <summary>
        /// Counts rows read past during paging and is not reset, so it persists across calls on
        /// this instance.
        /// </summary>
        int skipped = 0;

        public int Start
        {
            get
            {
                return start;
            }

            set
            {
                start = value;
            }
        }

        public int Limit
        {
            get
            {
                return limit;
            }

            set
            {
                limit = value;
            }
        }

        public ClassicRowMapper(Type type)
        {
            this.type = type;
        }


        public object MapRow(IDataReader reader, int rowNum)
        {
            // The builder is made from the first reader seen and reused for every later row.
            if (mapper == null)
                mapper = DynamicBuilder.CreateBuilder(type, reader);

            if (Limit > 0)
            {
                if (rowNum == 0)
                {
                    while (skipped < Start)
                    {
                        // If rows run out before Start is reached, this row maps to null.
                        if (!reader.Read())
                            return null;
                        skipped++;
                    }

                    skipped++;//the current row
                }
                // once the rows of interest have been taken, move past the result set to stop reading
                var item = mapper.Build(reader);
                // With Start 10 and Limit 5, skipped becomes 11, so row 4 gives 15 and ends
                // reading after five items.
                if (rowNum + skipped >= Start + Limit)
                    reader.NextResult();
                return item;
            }
            return mapper.Build(reader);

        }


    }
}
