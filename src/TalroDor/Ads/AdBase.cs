using UnityEngine;
namespace TalroDor.Ads
{
    public class AdBase : MonoBehaviour
    {
        public ADIDS adIds
        {
            get
            {
                // This searches the scene for an AdsManager on every read; the result is not
                // cached.
                return FindObjectOfType<AdsManager>().adIds;
            }
        }
    }
}
