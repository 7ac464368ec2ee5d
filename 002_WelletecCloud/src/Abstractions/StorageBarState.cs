namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// What the storage bar shows. Each static property gives a new value, so a caller may set
    /// <see cref="IsOverrage"/> on it; values compare by kind.
    /// </summary>
    public class StorageBarState : Enumeration
    {
        public static StorageBarState None => new StorageBarState(0, nameof(None), false, false, false);

        public static StorageBarState StorageStatus => new StorageBarState(1, nameof(StorageStatus), false, false, false);

        public static StorageBarState Calculating => new StorageBarState(2, nameof(Calculating), true, false, false);

        public static StorageBarState Error => new StorageBarState(3, nameof(Error), false, true, false);

        public static StorageBarState ErrorAndCalculating => new StorageBarState(4, nameof(ErrorAndCalculating), true, true, false);

        public static StorageBarState Unlimited => new StorageBarState(5, nameof(Unlimited), false, false, true);

        public static StorageBarState UnlimitedAndCalculating => new StorageBarState(6, nameof(UnlimitedAndCalculating), true, false, true);

        private StorageBarState(int id, string name, bool isCalculating, bool isErrorState, bool isUnlimitedState)
            : base(id, name)
        {
            IsCalculating = isCalculating;
            IsErrorState = isErrorState;
            IsUnlimitedState = isUnlimitedState;
        }

        public bool IsCalculating { get; }

        public bool IsErrorState { get; }

        public bool IsUnlimitedState { get; }

        /// <summary>
        /// Set on an error state when the used space has reached the plan's quota.
        /// </summary>
        public bool IsOverrage { get; set; }
    }
}
