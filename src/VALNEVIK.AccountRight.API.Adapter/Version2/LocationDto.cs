/*
 * Flat query row for a location, with its address nested as an AddressDto; the location query
 * helper maps it to the API Location contract.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class LocationDto
    {
        public int RecordId { get; set; }
        public Guid UID { get; set; }
        /// <summary>
        /// Raw row-version bytes, converted with ToLong into Location.RowVersion.
        /// </summary>
        public byte[] ChangeCtr { get; set; }
        public string Identifier { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
        public bool CanSell { get; set; }
        public string Notes { get; set; }
        public AddressDto Address { get; set; }
    }
}
