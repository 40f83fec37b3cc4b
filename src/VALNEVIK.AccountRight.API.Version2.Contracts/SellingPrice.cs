using System.Collections.Generic;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The prices of an item for quantities over QuantityOver, by price level ("LevelA" to "LevelF").
    /// </summary>
    public class SellingPrice
    {
        public double QuantityOver { get; set; }

        public Dictionary<string, decimal> Levels { get; set; }
    }
}
