/*
 * Serializable record of one incoming request: its id, the sender's name and id, and its
 * RequestType. RequestUiManager.SetInfo copies RequestId and FromId from it and uses FromId to
 * fetch the sender's profile picture. The fields are private but marked SerializeField so Unity
 * stores them, while the public properties give plain get and set access.
 */
using UnityEngine;

namespace Rainbow
{
    [System.Serializable]
    public class Request
    {
        [SerializeField]
        private string mRequestId;
        [SerializeField]
        private string mFromName;
        [SerializeField]
        private string mFromId;
        [SerializeField]
        private RequestType mType;

        public string RequestId
        {
            get
            {
                return mRequestId;
            }
            set
            {
                mRequestId = value;
            }
        }

        public string FromName
        {
            get
            {
                return mFromName;
            }
            set
            {
                mFromName = value;
            }
        }

        public string FromId
        {
            get
            {
                return mFromId;
            }
            set
            {
                mFromId = value;
            }
        }

        public RequestType Type
        {
            get
            {
                return mType;
            }
            set
            {
                mType = value;
            }
        }
    }
}
