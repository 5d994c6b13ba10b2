/*
 * Fetches the order items of the user whose id CALRINORCommunicationSettings holds, and keeps them
 * as OrderItem objects, each with a product guid, a license guid, files and images. The items'
 * productGuid values can be fed to CALRINORProductDetailProcess.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace EllaRa.BackendCalls
{
    /// <summary>
    /// Gets the logged-in user's order items. OrderItems stays an empty list when the call fails.
    /// </summary>
    public class CALRINORPurchasedItemsProcess : CALRINORWebRequest
    {
        /// <summary>
        /// Starts as an empty list, so readers never see null. The list is replaced only when an
        /// answer carries a data array.
        /// </summary>
        public List<OrderItem> OrderItems { get; private set; } = new List<OrderItem>();
        public List<OrderItem> ResultConvertedData => OrderItems;

        /// <summary>
        /// The user id is read while the object is being built, so SetUserId must have run before
        /// this. For example, user id 7 gives micro_order/order/user/7/items.
        /// </summary>
        public CALRINORPurchasedItemsProcess(string name = "CALRINOR Purchased Items") :
            base(
                name,
                CALRINORCommunicationSettings.CreateUri($"micro_order/order/user/{CALRINORCommunicationSettings.UserId}/items")
                )
        {
        }

        protected override void OnSuccess(string requestResult)
        {
            var result = JsonConvert.DeserializeObject<OrderItemsReceiveMessage>(requestResult);
            // A null body, or a message without data, keeps the earlier list, which on a new
            // object is the empty one.
            if (result != null && result.data != null)
                OrderItems = result.data;
            base.OnSuccess(requestResult);
        }

        [System.Serializable]
        private class OrderItemsReceiveMessage : CALRINORResultMessageBase
        {
            public List<OrderItem> data;
        }

        [System.Serializable]
        public class OrderItem
        {
            public string name;
            public string productGuid;
            /// <summary>
            /// Newtonsoft fills this field from the JSON key of the same name, so this spelling
            /// must stay as it is or the value stays null.
            /// </summary>
            public string lisenceGuid;
            public List<CALRINOR_File> files;
            public List<CALRINOR_File> images;
        }

        [System.Serializable]
        public class CALRINOR_File
        {
            public string guid;
            public string virtualPath;
            public string originalFilename;
            public int fileType;
        }
    }
}
