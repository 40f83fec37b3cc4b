/*
 * Query projection of a purchase order: record id, UID, status, a supplier card link and a layout
 * value that stays null when unset.
 */
using System;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.AccountRight.API.Adapter.Common.DTOs
{
    public class PurchaseOrderQueryDto
    {
        public int RecordId { get; set; }

        public Guid Uid { get; set; }

        public PurchaseOrderStatus Status { get; set; }

        public CardLinkDto Supplier { get; set; }

        public LayoutType? LayoutValue { get; set; }
    }
}
