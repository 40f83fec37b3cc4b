// Stand-in for Huxley's payment method service: the company file's PaymentMethod rows {RecordId, Description}.
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.Utilities.Extensions;

namespace VALNEVIK.Huxley.BusinessLayer.Services
{
    internal sealed class PaymentMethodService : IPaymentMethodService
    {
        private readonly CompanyFile _companyFile;

        public PaymentMethodService(CompanyFile companyFile)
        {
            _companyFile = companyFile;
        }

        public IEnumerable<IPaymentMethod> GetAllPaymentMethods()
        {
            lock (_companyFile.Store.SyncRoot)
                return _companyFile.Store.Rows("PaymentMethod")
                    .Select(r => (IPaymentMethod)new PaymentMethod(r.GetInt("RecordId") ?? 0, r.GetString("Description")))
                    .ToList();
        }

        private sealed class PaymentMethod : IPaymentMethod
        {
            public PaymentMethod(int id, string description)
            {
                Id = id;
                Description = description;
            }

            public int Id { get; }

            public string Description { get; }
        }
    }
}
