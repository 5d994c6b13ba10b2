/*
 * Fetches one product by its guid, sending the logged-in user's token, and turns the data object
 * of the JSON answer into a CALRINOR_ProductDetail. Both constructors build the same
 * micro_product/product/{guid} address; one takes the guid from a purchased OrderItem and lets the
 * caller choose the process name. OnSuccess parses the body first and only then calls the base
 * OnSuccess, so ProductDetail is already set when the base handling runs.
 */
using Newtonsoft.Json;

namespace EllaRa.BackendCalls
{
    /// <summary>
    /// Gets the detail of one product. ProductDetail stays null when the call fails.
    /// </summary>
    public class CALRINORProductDetailProcess : CALRINORWebRequest
    {
        public CALRINOR_ProductDetail ProductDetail { get; private set; }
        /// <summary>
        /// Returns the same object as ProductDetail under a second name.
        /// </summary>
        public CALRINOR_ProductDetail ResultConvertedData => ProductDetail;

        public CALRINORProductDetailProcess(string name, CALRINORPurchasedItemsProcess.OrderItem item) :
            base(name, CALRINORCommunicationSettings.CreateUri("micro_product/product/" + item.productGuid))
        {
        }

        public CALRINORProductDetailProcess(string productGuid) :
            base("CALRINOR Product Detail", CALRINORCommunicationSettings.CreateUri("micro_product/product/" + productGuid))
        {
        }

        protected override void OnSuccess(string requestResult)
        {
            // A body that is the JSON literal null gives a null message, and ?. then leaves
            // ProductDetail null instead of throwing. A body that is not valid JSON makes
            // DeserializeObject throw before base.OnSuccess is reached.
            ProductDetail = JsonConvert.DeserializeObject<ProductDetailReceiveMessage>(requestResult)?.data;
            base.OnSuccess(requestResult);
        }

        [System.Serializable]
        private class ProductDetailReceiveMessage : CALRINORResultMessageBase
        {
            public CALRINOR_ProductDetail data;
        }

        [System.Serializable]
        public class CALRINOR_ProductDetail
        {
            public string guid;
            public int productTypeId;
            /// <summary>
            /// Each text is an array of language/value pairs rather than a single string.
            /// </summary>
            public CALRINOR_LocalizedeString[] name;
            public CALRINOR_LocalizedeString[] shortDescription;
            public CALRINOR_LocalizedeString[] fullDescription;
            public string createdAt;
            public CALRINOR_Owner owner;
            /// <summary>
            /// Files and images reuse the CALRINOR_File shape from the purchased-items call.
            /// </summary>
            public CALRINORPurchasedItemsProcess.CALRINOR_File[] files;
            public CALRINORPurchasedItemsProcess.CALRINOR_File[] images;
        }

        [System.Serializable]
        public class CALRINOR_LocalizedeString
        {
            public string language;
            public string value;
        }

        [System.Serializable]
        public class CALRINOR_Owner
        {
            public string label;
        }
    }
}
