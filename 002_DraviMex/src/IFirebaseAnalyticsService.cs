using System.Collections.Generic;

namespace DraviMex
{
    /// <summary>
    /// Analytics hooks whose behaviour lives entirely in the implementing class. Every method takes
    /// an event id or user data as strings. The dictionary overloads of SendEvent, InsertSendEvent
    /// and UpdateSendEvent share one signature, so whatever separates insert and update from a
    /// plain send is decided by that implementation.
    /// </summary>
    public interface IFirebaseAnalyticsService
    {
        /// <summary>
        /// Used to send custom events
        /// </summary>
        /// <param name="eventId">Event identifier</param>
        void SendEvent(string eventId);

        /// <summary>
        /// Used to send custom events
        /// </summary>
        /// <param name="eventId">Event identifier</param>
        /// <param name="paramName">Param name</param>
        /// <param name="value">The value of the parameter</param>
        void SendEvent(string eventId, string paramName, string value);


        /// <summary>
        /// Used to send custom events
        /// </summary>
        /// <param name="eventId">Event identifier</param>
        /// <param name="parameters">Parameters</param>
        void SendEvent(string eventId, IDictionary<string, string> parameters);

        /// <summary>
        /// Used to send custom events
        /// </summary>
        /// <param name="eventId">Event identifier</param>
        /// <param name="parameters">Parameters</param>
        void InsertSendEvent(string eventId, IDictionary<string, string> parameters);

        /// <summary>
        /// Used to send custom events
        /// </summary>
        /// <param name="eventId">Event identifier</param>
        /// <param name="parameters">Parameters</param>
        void UpdateSendEvent(string eventId, IDictionary<string, string> parameters);

        /// <summary>
        /// Sets the identifier for the user
        /// </summary>
        /// <param name="userId">Identifier</param>
        void SetUserId(string userId);


        /// <summary>
        /// Sets the user properties
        /// </summary>
        /// <param name="name">Name</param>
        /// <param name="value">Value</param>
        void SetUserProperty(string name, string value);
    }
}
