/*
 * Callback contract whose implementers receive either a CompactUpdateResponse when an update
 * request succeeds or the Exception when it fails.
 */
using Shared.UpdateClient.XML;
using System;

namespace Shared.UpdateClient
{
    public interface IUpdateListener
    {        
        void OnUpdateRequestSucceeded(CompactUpdateResponse response);

        void OnUpdateRequestFailed(Exception e);        
    }
}
