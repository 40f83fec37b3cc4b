/*
 * Lets an object be handed the API request context it works within.
 */
using VALNEVIK.AccountRight.API.Core.Interfaces.DTOs;

namespace VALNEVIK.AccountRight.API.Core.Interfaces
{
    public interface IApiRequestContextSupport
    {
        void SetApiRequestContext(IApiRequestContext apiRequestContext);
    }
}
