namespace VALNEVIK.AccountRight.API.Core.Base
{
    public enum ValidationErrorCodes
    {
        VALNEVIK0400 = 400,
        VALNEVIK0401 = 401,
        VALNEVIK0600 = 600,
        VALNEVIK0601 = 601,
        VALNEVIK0700 = 700,
        E1000PropertyNotSortableFilterable = 1000,
        InvalidValue = 4000,
        ValueIsInvalid = 4001,
        ReferenceIsInvalid = 4002,
        TaxCodeNotFound = 4003,
        StringLengthExceeded = 4004,
        MissingField = 4005,
        ParentAccountHasChildWithSameNumber = 4006,
        ParentAccountInUseByTransaction = 4007,
        AccountNumberAlreadyExists = 4008,
        ParentAccountCannotBeHeader = 4009,
        InvalidCardUid = 4010,
        BankAccountFormatAustraliaInvalid = 4011,
        AccountIdFormatInvalid = 4012,
        HuxleyError = 4100,
        ApprovableTimeExceptionIdRequired = 4101,
        UnpaidBalanceShippingCharge = 4102,
        FOREIGN_CURRENCY_FIELDS_INVALID = 4200,
        FIELD_REQUIRED_FOR_UPDATE = 4201,
        VALUE_NOT_POSITIVE = 4202,
        INVALID_CURRENCY = 4203
    }
}
