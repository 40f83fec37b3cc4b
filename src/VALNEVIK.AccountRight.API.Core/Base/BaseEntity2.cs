/*
 * Base for entities that record whether they are new: SetIsNew stores the flag that
 * IBaseEntity.IsNew returns.
 */
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Core.Base
{
    public abstract class BaseEntity2 : IBaseEntity
    {
        private bool _isNew;

        bool IBaseEntity.IsNew => _isNew;

        public void SetIsNew(bool isNew)
        {
            _isNew = isNew;
        }
    }
}
