/*
 * Query projection of a sale order: record id, UID, status, customer card link and a nullable
 * layout value.
 */
using System;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.AccountRight.API.Adapter.Common.DTOs
{
    public partial class SaleOrderDto
    {
        public int RecordId { get; set; }

        public Guid Uid { get; set; }

        public SaleOrderStatus Status { get; set; }

        public CardLinkDto Customer { get; set; }
        
        public LayoutType? LayoutValue { get; set; }
    }
}
