/*
 * Answers Messenger requests sent to the tracker service's binder: a state request gets a reply on
 * the sender's ReplyTo carrying the tracker state as JSON with the caller's requestId echoed back,
 * and every other code is ignored.
 */
using System;
using Android.OS;
using Android.Util;

namespace Quasatix.Xamatron.Droid.LocationTracker
{
    public class RequestHandler : Handler
    {
        static string TAG = typeof(RequestHandler).FullName;
        /// <summary>
        /// Held weakly, so Service yields null once the tracker is collected, and the reply then
        /// carries null json_data.
        /// </summary>
        WeakReference<LocationTracker> serviceRef;

        public RequestHandler(LocationTracker service)
        {
            serviceRef = new WeakReference<LocationTracker>(service);
        }

        LocationTracker Service
        {
            get
            {
                LocationTracker service;
                if (serviceRef.TryGetTarget(out service))
                {
                    return service;
                }
                return null;
            }
        }

        public override void HandleMessage(Message msg)
        {
            switch (msg.What)
            {
                case Constants.GET_LOCATIONTRACKER_STATE_REQUEST:
                    var json = Service?.GetStateAsJson(msg);

                    Bundle bundle = new Bundle();
                    // Echoing requestId lets the client match this reply to its request.
                    bundle.PutString("requestId", msg.Data.GetString("requestId"));
                    bundle.PutString("json_data", json);

                    Message message = Message.Obtain(null, Constants.GET_LOCATIONTRACKER_STATE_RESPONSE);
                    message.Data = bundle;

                    try
                    {
                        // A RemoteException here, raised when the client is gone, is only logged
                        // and the reply is dropped.
                        msg.ReplyTo.Send(message);
                    }
                    catch (RemoteException exRemote)
                    {
                        Log.Error(TAG, exRemote, "Error occured when sending message to the client");
                    }

                    break;
                default:
                    break;
            }
        }
    }
}
