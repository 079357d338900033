using System;

namespace Jalsavo.Sdk.Devices.Id.Business.Attributes
{
    /// <summary>
    /// A custom attribute to be attached to properties that carry database location information.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = true)]
    public sealed class DbInfo : Attribute
    {
        private readonly string _dbLocationId;
        private readonly string _dbLocationName;
        private readonly bool _isMetaData;
        /// <summary>
        /// These fields are assigned only in the constructors, so a value is fixed once the
        /// attribute is built.
        /// </summary>
        private readonly string[] _hierarchicalContainers;

        /// <summary>
        ///  Gives a property database location information.
        /// </summary>
        /// <param name="dbLocationId">The container when it is sent over to the DataVaultTableContainer</param>
        /// <param name="dbLocationName">THe container title used for tracking.</param>
        public DbInfo(string dbLocationId, string dbLocationName)
        {
            // This constructor leaves HierarchicalContainers null and IsMetaData false, so readers
            // must handle a null array.
            _dbLocationId = dbLocationId;
            _dbLocationName = dbLocationName;
        }

        /// <summary>
        ///  Gives a property database location information.
        /// </summary>
        /// <param name="dbLocationId">The container when it is sent over to the DataVaultTableContainer</param>
        /// <param name="dbLocationName">THe container title used for tracking.</param>
        /// <param name="hierarchicalContainers">Unique containers sent to the DataVault.</param>
        public DbInfo(string dbLocationId, string dbLocationName, params string[] hierarchicalContainers)
        {
            // With no extra arguments, params supplies an empty array, so HierarchicalContainers
            // is empty rather than null here, unlike the two-argument constructor.
            _dbLocationId = dbLocationId;
            _dbLocationName = dbLocationName;
            // The array is stored by reference, so changes made through HierarchicalContainers are
            // visible to every later read.
            _hierarchicalContainers = hierarchicalContainers;
        }

        /// <summary>
        ///  Gives a property database location information.
        /// </summary>
        /// <param name="dbLocationId">The container when it is sent over to the DataVaultTableContainer</param>
        /// <param name="dbLocationName">THe container title used for tracking.</param>
        /// <param name="isMetaData">Identifies this to use the Two-Column Meta Data Container.</param>
        /// <param name="hierarchicalContainers">Unique containers sent to the DataVault.</param>
        public DbInfo(string dbLocationId, string dbLocationName, bool isMetaData, params string[] hierarchicalContainers)
        {
            // Overload choice matters: a bool third argument picks this constructor, while a
            // string third argument picks the previous one and leaves IsMetaData false.
            _dbLocationId = dbLocationId;
            _dbLocationName = dbLocationName;
            _isMetaData = isMetaData;
            _hierarchicalContainers = hierarchicalContainers;
        }

        /// <summary>
        /// The container when it is sent over to the DataVaultTableContainer
        /// </summary>
        public string DbLocationId
        {
            get { return _dbLocationId; }
        }

        /// <summary>
        /// THe container title used for tracking.
        /// </summary>
        public string DbLocationName
        {
            get { return _dbLocationName; }
        }

        /// <summary>
        /// Identifies this to use the Two-Column Meta Data Container.
        /// </summary>
        public bool IsMetaData
        {
            get { return _isMetaData; }
        }

        /// <summary>
        /// Unique indentifiers used for containers that need cuspect information assigned explicitly. 
        /// </summary>
        public string[] HierarchicalContainers
        {
            get { return _hierarchicalContainers; }
        }
    }
}
