/*
 * Carries one purchase order header as plain settable properties with no behaviour of its own;
 * nullable members can be left unset instead of taking a default value.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.Huxley.Domain.LLBLGen.RelationClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    ///   <para>Represents an instance of a purchase order.</para>
    /// </summary>
    public class PurchaseOrderDto
    {
        public int RecordId { get; set; }
        /// <summary>
        /// Raw concurrency bytes as read; in this document the service line mapper turns the same
        /// kind of field into a long row version with ToLong.
        /// </summary>
        public byte[] ChangeCtr { get; set; }
        public Guid UID { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Nullable flags, so null stays distinct from false.
        /// </summary>
        public bool? IsTaxInclusive { get; set; }
        public bool? IsReportable { get; set; }
        public LayoutType? LayoutValue { get; set; }
        public DateTime Date { get; set; }
        public string SupplierInvoiceNumber { get; set; }    
        /// <summary>
        /// The supplier is a nested link object rather than a raw id.
        /// </summary>
        public CardLinkDto Supplier { get; set; }                      
        public double? ChargeForLatePayment { get; set; }          
        public double? DiscountForEarlyPayment { get; set; }         
        public int? NumberOfDaysForDiscount { get; set; }        
        public int? NumberOfDaysForBalanceDue { get; set; }       
        public short? PaymentType { get; set; } 
        /// <summary>
        /// These non-nullable amounts read 0 when never assigned, unlike the nullable payment terms
        /// above.
        /// </summary>
        public decimal CachedTaxAmount { get; set; }                
        public decimal CachedAmount { get; set; }      
        public int? CategoryId { get; set; }     
        public string Memo { get; set; }    
        public decimal AppliedToDate { get; set; }              
        public decimal BalanceDue { get; set; }              
        public PurchaseOrderStatus Status { get; set; }        
        public string Address { get; set; }            
        public int? CurrencyId { get; set; } 
    }
}
