/*
 * Builds port entities for a transporting structure; receiving ports get the structure and port
 * config, while sending ports also get the shared crate builder.
 */
namespace Game
{
    public class PortsBuilder
    {
        readonly TransportingResourcesBuilder _cratesBuilder;

        public PortsBuilder(TransportingResourcesBuilder cratesBuilder)
        {
            _cratesBuilder = cratesBuilder;
        }

        public ReceivingPortEntity BuildReceivingPort(TransportingStructure structure, PortConfig portConfig)
        {
            return new ReceivingPortEntity(structure, portConfig);
        }

        public SendingPortEntity BuildSendingPort(TransportingStructure structure, PortConfig portConfig)
        {
            return new SendingPortEntity(_cratesBuilder, structure, portConfig);
        }
    }
}
