// Stand-in for the document action a sale is saved with (BusinessEvent.DeliveryIntention): the company file's number of
// the DocumentAction. Any enumeration value of a document action converts to it, as the payment type of credit terms does.
using System;

namespace VALNEVIK.Huxley.API.ValueObjects
{
    public struct DocumentActionNumber
    {
        public DocumentActionNumber(int value)
        {
            Value = value;
        }

        public int Value { get; }

        public static implicit operator DocumentActionNumber(Enum documentAction) => new DocumentActionNumber(documentAction == null ? 0 : Convert.ToInt32(documentAction));

        public static explicit operator int(DocumentActionNumber documentAction) => documentAction.Value;
    }
}
