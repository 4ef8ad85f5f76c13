/*
 * Tracks an entity's persistence state as bit flags packed into one integer: 1 loaded, 2 dirty, 4
 * deleted, 8 new. The Mark methods overwrite the whole value with a single flag. The boolean
 * properties set or clear one bit and leave the others alone, so flags can be combined. V exposes
 * the raw integer for data-contract serialization.
 */
using System;
using System.Text;
using System.Runtime.Serialization;

namespace Framework.Domain
{
	/// <summary>
	/// 定义域对象持久化状态值<para/>
	/// 注意，为了性能上的考虑，无状态设置检测控制，使用时注意。<para/>
    /// New标识为新建状态; 该状态还可表示被保存的快照状态.<para/>
    /// Loaded标识为已加载状态; 即从DAO中获得数值,而非创建量,<para/> 
    /// Deleted 既为取出又被标为删除状态.
	/// </summary>
    [Serializable]
    [DataContract(Name = "State", Namespace = "Contract.Domain")]
	public sealed class EntityState
	{
		/// <summary>
		/// Starts at 1, so a freshly constructed state reports Loaded and nothing else.
		/// </summary>
		private int iValue = 1;

        /// <summary>
        /// 标识
        /// </summary>
        [DataMember]
        public int V
        {
            get { return iValue; }
            // Stores any integer as given; bits above 8 are kept, but no property or ToString
            // reads them.
            set { iValue = value; }
        }
		/// <summary>
		/// 标识为存在
		/// </summary>
		public void MarkLoaded()
		{
			iValue = 1;
		}
		/// <summary>
		/// 标识为变更
		/// </summary>
		public void MarkDirty()
		{
			iValue = 2;
		}
		/// <summary>
		/// 标识为删除
		/// </summary>
		public void MarkDeleted()
		{
			iValue = 4;
		}
		/// <summary>
		/// 标识为新建
		/// </summary>
		public void MarkNew()
		{
			iValue = 8;
		}
		/// <summary>
		/// 是否已载入
		/// </summary>
		public bool Loaded
		{
            get { return GetBit(1); }
            set { SetBit(1, value); }
		}
		/// <summary>
		/// 是否脏状态,或者变更过状态
		/// </summary>
		public bool Dirty
		{
            get { return GetBit(2); } 
            set { SetBit(2, value); }
		}
		/// <summary>
		/// 是否已删除
		/// </summary>
		public bool Deleted
		{
            get { return GetBit(4); }
            set { SetBit(4, value); }
		}
		/// <summary>
		/// 是否新建
		/// </summary>
		public bool New
		{
            get { return GetBit(8); }
            set { SetBit(8, value); }
		}
        private bool GetBit(int iState)
        {
            return (iValue & iState) > 0;
        }
        private void SetBit(int iState, bool bState)
        {
            if (bState)
                iValue |= iState;
            else
            {
                // Subtracts only when the bit is present, which clears it. For example, 3 (loaded
                // and dirty) with Dirty = false becomes 1, while clearing an absent bit leaves the
                // value unchanged.
                if(GetBit(iState))
                    iValue -= iState;
            }
        }
        /// <summary>
        /// 获取当前EntityState的快照
        /// </summary>
        /// <returns>当前EntityState的快照</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("State:");
            sb.AppendFormat(" [New={0}],", New);
            sb.AppendFormat(" [Loaded={0}],", Loaded);
            sb.AppendFormat(" [Dirty={0}],", Dirty);
            sb.AppendFormat(" [Deleted={0}]", Deleted);
            return sb.ToString();
        }
	}
}
