/*
 * Two link DTOs: ActivityLinkDto names an activity by UID, while CardLinkDto references a card
 * through nullable identity fields and derives a display name from them.
 */
using System;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.AccountRight.API.Adapter.Common.DTOs
{
    using CardType = VALNEVIK.Huxley.API.Entities.CardType;
    public class ActivityLinkDto
    {
        public Guid UID { get; set; }
        public string Name { get; set; }
        
    }

    public class CardLinkDto
    {
        public Guid? UID { get; set; }
        public string Name { get; set; }

        public string Name2 { get; set; }

        public string Company { get; set; }
        public bool? IsIndividual { get; set; }
        public CardType? CardType { get; set; }

        public string DisplayID { get; set; }

        public int? RecordId { get; set; }

        /// <summary>
        /// An individual yields "Name2 Name", so Name2 "A" with Name "B" gives "A B"; a null or
        /// false IsIndividual yields Company, which may itself be null.
        /// </summary>
        public string FullName
        {
            get
            {
                return IsIndividual.GetValueOrDefault() == true
                           ? string.Format("{0} {1}", Name2, Name)
                           : Company;
            }
        }
        
    }

   
}
