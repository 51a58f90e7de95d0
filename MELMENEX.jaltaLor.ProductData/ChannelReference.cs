/*
 * Holds an array of channel types that must be passed at construction and exposes it read-only,
 * returning the same array reference it was given.
 */
using System;

namespace MELMENEX.jaltaLor.ProductData {
    public class ChannelReference {
        private Type[] channelTypes;
        
        public Type[] ChannelTypes { 
            get {
                return channelTypes;
            }
        }

        private ChannelReference() {
        }

        public ChannelReference(Type[] channelTypes) {
            this.channelTypes = channelTypes;
        }
    }
}
