/*
 * Contract behavior for service contract interfaces that declares ConnectionFault, DataReaderFault
 * and SecurityFault on every operation. Operations then need no explicit FaultContract attribute
 * for these types. All the work happens in Validate, and the other hooks do nothing.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.ServiceModel.Description;

namespace Dravenor.Common.Data.Faults
{
	[AttributeUsage(AttributeTargets.Interface, AllowMultiple = false, Inherited = true)]
	public class StandardFaultsAttribute : Attribute, IContractBehavior
	{
		/// <summary>
		/// The only types added automatically; AgentSiteBindingFault is not in this list.
		/// </summary>
		private static readonly Type[] StandardExceptionFaults =
		{
			typeof(ConnectionFault), 
			typeof(DataReaderFault), 
			typeof(SecurityFault)
		};

		public void AddBindingParameters(ContractDescription contractDescription, ServiceEndpoint endpoint, System.ServiceModel.Channels.BindingParameterCollection bindingParameters)
		{ }

		public void ApplyClientBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint, System.ServiceModel.Dispatcher.ClientRuntime clientRuntime)
		{ }

		public void ApplyDispatchBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint, System.ServiceModel.Dispatcher.DispatchRuntime dispatchRuntime)
		{ }

		public void Validate(ContractDescription contractDescription, ServiceEndpoint endpoint)
		{
			// Adds each listed type to every operation that does not already declare a fault with
			// that detail type, so an explicit declaration is never duplicated.
			foreach (OperationDescription opdesc in contractDescription.Operations)
			{
				foreach (var exceptionFault in StandardExceptionFaults)
				{
					if (!opdesc.Faults.Any(f => f.DetailType == exceptionFault))
						opdesc.Faults.Add(CreateFault(exceptionFault));
				}
			}
		}

		private static FaultDescription CreateFault(Type faultType)
		{
			// The action defaults to the type name, and a DescriptionAttribute on the type
			// replaces it. None of the three listed types has one, so their actions are their type
			// names.
			string action = faultType.Name;

			var descAttribute = (DescriptionAttribute)Attribute.GetCustomAttribute(faultType, typeof(DescriptionAttribute));
			if (descAttribute != null)
				action = descAttribute.Description;

			return new FaultDescription(action)
			{
				DetailType = faultType,
				Name = faultType.Name
			};
		}
	}
}
