using System;
using System.Collections.Generic;
using System.IO;
using MELMENEX.jaltaLor.PDBEnums;
using MELMENEX.jaltaLor.ProductData;
using PD = MELMENEX.jaltaLor.ProductData;

namespace MELMENEX.jaltaLor.GeneralLogic
{
    /// <summary>
    /// The memory image of the logic module, built from the project as it stands through
    /// CreateImageContext and the code database. Its layout, numbers big-endian:
    ///   address table:     count (1), then group address (2) and flags (1: internal 1, group speaker 2)
    ///   association table: count (1), then address index (1), object number (1), flags (1: sending 1)
    ///   object table:      count (1), then type (1) and flags (1)
    ///   user timer table:  count (1), then time base (1)
    ///   function table:    count (1), then function code (2) and parameter offset (2)
    ///   parameters:        size (2), then the channel parameter bytes
    ///   module table:      count (1), then ID (2), used heap (2), init offset (2), destroy offset (2),
    ///                      code size (2) and the code
    /// </summary>
    public partial class Project
    {
        /// <summary>
        /// The channels of the logic module and of its modules, then those of the general
        /// functions, in image order.
        /// </summary>
        private List<Channel> ImageChannels()
        {
            List<Channel> channels = new List<Channel>();
            foreach (Device device in devices)
            {
                channels.AddRange(Channels(device));
            }
            return channels;
        }

        /// <summary>
        /// Each object's number in the object table: a channel's objects follow the highest
        /// number of the channel before, at their position in the channel.
        /// </summary>
        internal Dictionary<CommunicationObject, uint> ObjectNumbers()
        {
            Dictionary<CommunicationObject, uint> numbers = new Dictionary<CommunicationObject, uint>();
            uint first = 0;
            foreach (Channel channel in ImageChannels())
            {
                uint next = first;
                foreach (CommunicationObject communicationObject in channel.Application.CommunicationObjects)
                {
                    numbers[communicationObject] = first + communicationObject.Position;
                    if (communicationObject.Exists)
                        next = Math.Max(next, first + communicationObject.Position + 1);
                }
                first = next;
            }
            return numbers;
        }

        public byte[] GetImage()
        {
            ChangeHint hint = ChangeHint.Complete();
            CreateImageContext context = new CreateImageContext();
            context.MemResources = new CreateImageContext.MemoryResource[(int)CreateImageContext.MemoryResourceIndex.CommsTab];
            for (int i = 0; i < context.MemResources.Length; i++)
            {
                context.MemResources[i] = new CreateImageContext.MemoryResource();
            }
            CreateImageContext.MemoryResource parameterResource = context.MemResources[(int)CreateImageContext.MemoryResourceIndex.PeiCode - 1];
            parameterResource.AddSegment(CreateImageContext.SegmentId.ChannelParameter, true, CreateImageContext.Affinity.None, 1, 0, -1);
            PD.Product product = devices[0].Product;
            context.CodeDb = new CodeDb(productDatabase.GetType().Assembly, product.GetType().Name, product.Version + ".0");

            foreach (Channel channel in ImageChannels())
            {
                PD.Application application = channel.Application.PDApplication;
                PD.Parameter[] parameters = application.Parameters;
                uint offset = context.CreateStdParameters(BlockSize(parameters), parameters, hint);
                WriteFreeTimers(context, offset, parameters);
                List<PD.Parameter> timers = FindAll(parameters, ParameterType.Timer);
                if (timers.Count > 0)
                    context.CreateStdUserTimers((ushort)timers.Count, parameters, hint);
                context.CreateStdFunctionTabEntry(offset, application.FunctionCode, hint);
                PD.CommunicationObject[] objects = new PD.CommunicationObject[channel.Application.CommunicationObjects.Length];
                for (int i = 0; i < objects.Length; i++)
                {
                    objects[i] = channel.Application.CommunicationObjects[i].PDObject;
                }
                context.CreateStdCommunicationObjects(objects, hint);
            }
            CreateAddressTables(context);

            MemoryStream image = new MemoryStream();
            ushort count = context.AllocAddrTabEntries(0);
            image.WriteByte((byte)count);
            for (int i = 0; i < count; i++)
            {
                Write(image, context.AddressTable[i].GroupAddress);
                image.WriteByte((byte)((context.AddressTable[i].InternalAddress ? 1 : 0) | (context.AddressTable[i].GroupSpeaker ? 2 : 0)));
            }
            count = context.AllocAssocTabEntries(0);
            image.WriteByte((byte)count);
            for (int i = 0; i < count; i++)
            {
                image.WriteByte((byte)context.AssocTable[i].Connection);
                image.WriteByte((byte)context.AssocTable[i].CommObjectNumber);
                image.WriteByte((byte)(context.AssocTable[i].Sending ? 1 : 0));
            }
            count = context.AllocCommObjTabEntries(0);
            image.WriteByte((byte)count);
            for (int i = 0; i < count; i++)
            {
                image.WriteByte(context.CommObjTable[i].Type);
                image.WriteByte(context.CommObjTable[i].Flags);
            }
            count = context.AllocUserTimerTabEntries(0);
            image.WriteByte((byte)count);
            for (int i = 0; i < count; i++)
            {
                image.WriteByte(context.UserTimerTable[i].TimerBase);
            }
            count = context.AllocFunctionTabEntries(0);
            image.WriteByte((byte)count);
            for (int i = 0; i < count; i++)
            {
                Write(image, context.FunctionTable[i].FunctionCode);
                Write(image, (ushort)context.FunctionTable[i].ParamOffset);
            }
            CreateImageContext.Segment segment = parameterResource.GetSegmentById(CreateImageContext.SegmentId.ChannelParameter);
            Write(image, (ushort)segment.AllocSize);
            image.Write(segment.Data, 0, (int)segment.AllocSize);
            List<CodeDb.Function> modules = context.ModuleTable;
            image.WriteByte((byte)modules.Count);
            foreach (CodeDb.Function function in modules)
            {
                Write(image, function.ID);
                Write(image, function.UsedHeap);
                Write(image, (ushort)function.OffsetInit);
                Write(image, (ushort)function.OffsetDestroy);
                Write(image, (ushort)function.Code.Length);
                image.Write(function.Code, 0, function.Code.Length);
            }
            return image.ToArray();
        }

        /// <summary>
        /// The image's checksum (CRC-32), which changes when the image does.
        /// </summary>
        public uint ImageVersion
        {
            get
            {
                uint crc = 0xFFFFFFFF;
                foreach (byte b in GetImage())
                {
                    crc ^= b;
                    for (int bit = 0; bit < 8; bit++)
                    {
                        crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                    }
                }
                return ~crc;
            }
        }

        /// <summary>
        /// One address table entry for each address the objects are linked to (with the host's
        /// group speaker flag), one association entry for each link; an object sends on its first
        /// address when it transmits.
        /// </summary>
        private void CreateAddressTables(CreateImageContext context)
        {
            Dictionary<CommunicationObject, uint> numbers = ObjectNumbers();
            List<Address> addresses = new List<Address>();
            List<Association> associations = new List<Association>();
            foreach (Channel channel in ImageChannels())
            {
                foreach (CommunicationObject communicationObject in channel.Application.CommunicationObjects)
                {
                    foreach (Association association in communicationObject.Associations)
                    {
                        associations.Add(association);
                        if (!addresses.Contains(association.Address))
                            addresses.Add(association.Address);
                    }
                }
            }
            List<ushort> speakers = new List<ushort>();
            foreach (AssociationFlags flags in HostApplication.GetAssociationsWithSendFlagAndGroupSpeaker())
            {
                if (flags.GroupSpeaker)
                    speakers.Add(flags.GroupAddress);
            }
            context.AllocAddrTabEntries((ushort)addresses.Count);
            for (int i = 0; i < addresses.Count; i++)
            {
                context.AddressTable[i].GroupAddress = addresses[i].Number;
                context.AddressTable[i].InternalAddress = addresses[i].IsInternal;
                context.AddressTable[i].GroupSpeaker = !addresses[i].IsInternal && speakers.Contains(addresses[i].Number);
            }
            context.AllocAssocTabEntries((ushort)associations.Count);
            for (int i = 0; i < associations.Count; i++)
            {
                CommunicationObject communicationObject = associations[i].CommunicationObject;
                context.AssocTable[i].Connection = (ushort)addresses.IndexOf(associations[i].Address);
                context.AssocTable[i].CommObjectNumber = (ushort)numbers[communicationObject];
                context.AssocTable[i].Sending = communicationObject.TransmitEnable && communicationObject.Associations[0] == associations[i];
            }
            context.SortAddressTable();
        }

        /// <summary>
        /// The bytes a block of parameters spans: up to the end of its farthest parameter.
        /// </summary>
        private static uint BlockSize(PD.Parameter[] parameters)
        {
            uint size = 0;
            foreach (PD.Parameter parameter in parameters)
            {
                size = Math.Max(size, Math.Max(parameter.Address + parameter.Size, BlockSize(parameter.Parameters)));
            }
            return size;
        }

        private static List<PD.Parameter> FindAll(PD.Parameter[] parameters, ParameterType type)
        {
            List<PD.Parameter> found = new List<PD.Parameter>();
            foreach (PD.Parameter parameter in parameters)
            {
                if (parameter.ParameterType == type)
                    found.Add(parameter);
                found.AddRange(FindAll(parameter.Parameters, type));
            }
            return found;
        }

        /// <summary>
        /// A free timer's range and factor go into its word as they are held.
        /// </summary>
        private static void WriteFreeTimers(CreateImageContext context, uint offset, PD.Parameter[] parameters)
        {
            foreach (PD.Parameter parameter in FindAll(parameters, ParameterType.FreeTimer))
            {
                if (parameter.Exists)
                    context.ApplyWordParameter(offset + parameter.Address, Convert.ToUInt16(parameter.ParameterValue));
            }
        }

        private static void Write(Stream stream, ushort value)
        {
            stream.WriteByte((byte)(value >> 8));
            stream.WriteByte((byte)value);
        }
    }
}
