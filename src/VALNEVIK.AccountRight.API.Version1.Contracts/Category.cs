using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version1.Contracts
{
    /// <summary>
    /// A category (cost centre); its id is the category number.
    /// </summary>
    public class Category : IEntity<string>, IBaseEntity
    {
        private bool _isNew;

        public string Id { get; set; }

        public long RowVersion { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public bool IsActive { get; set; }

        bool IBaseEntity.IsNew => _isNew;

        public void SetIsNew(bool isNew)
        {
            _isNew = isNew;
        }
    }
}
