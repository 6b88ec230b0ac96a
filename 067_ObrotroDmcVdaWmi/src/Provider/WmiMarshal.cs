using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using System;

namespace Obrotro.Dmc.Vda.Wmi.Provider
{
    /// <summary>
    /// Helper implementing a few static methods to help with marshaling between COM and .NET for WMI instance data.
    /// </summary>
    class WmiMarshal
    {
        private WmiMarshal()
        {
        }

        #region native marshal methods
        //Marshals the input parameters object to implace the Putmethod parameters.
        internal static CaselessParameterDictionary MarshalInputParams(IWbemClassObject pInParams)
        {
#pragma warning disable 219
            // hr keeps the last COM result so it can be checked after the loop.
            int hr;
#pragma warning restore 219

            //Handle (IWbemClassObject.GetMethodParameters returning null) scenario.
            if (pInParams == null)
            {
                return null;
            }

            //Put the object in the begin method.
            CaselessParameterDictionary InputParamsPropertyBag;

            // Flag 64 excludes qualifier flavors from the enumeration.
            hr = pInParams.BeginEnumeration(64); //64 = WBEMFlags.wbemNoFlavors
            ComHelper.ThrowIfFailed(hr);

            int lFlavor = 0;
            CIMTYPE puType = CIMTYPE.ILLEGAL; //until filled

            try
            {

                InputParamsPropertyBag = new CaselessParameterDictionary();

                string bstrName;
                object pVal;

                // Next returns 0 while properties remain. Any other value ends the loop and goes
                // to ThrowIfFailed, which is expected to let the normal end-of-enumeration code
                // through.
                while ((hr = pInParams.Next(0, out bstrName, out pVal, ref puType, ref lFlavor)) == 0)
                {
                    InputParamsPropertyBag.Add(bstrName, pVal);
                }

                ComHelper.ThrowIfFailed(hr);
            }
            finally
            {
                //Clean off our use of resources
                hr = pInParams.EndEnumeration();
            }
            return InputParamsPropertyBag;
        }

        #endregion

        #region marshaling methods

        // When we are about to send the .NET world an object from a COM world, or vice versa
        // There are couple of things that we need to keep in mind on how we marshal the data
        // and this class is a result of decisions / choices that we have made.
        // 1. We detect the destination type by .NET reflection and we first convert it properly to the destination type.This destination type 
        // conversion is regularly a no op, but it handles say a client passing a string type when an object is expected, by converting to an 
        // object.
        // 2. 
        // We would prefer to pass the object by value (as opposed to by reference) when it is a "byvals" primitive type, so we unbox the 
        // object also
        // 3. Array parameters are to be passed as .NET reference(System.Array) in the .NET world so everything is consistent 
        // (since the incoming array could be anything derived from System.Array) - again with by value semantics.

        #region para marshal helper methods

        // this method assumes the outgoing type is actually array
        // this method is to convert an non reference .NET object to either
        // {outbound to provider code / optimization to avoid casting in provider code}  casting to value type, or primitive types OR
        // {inbound from provider code, prepare things to go back to in the service code} box up the service side output into a C# host consumable form 
        static void PrepareArrayForProvider(ref object oValue, Type destType)
        {
            Array varr = (Array)oValue;
            Type t = oValue.GetType();
            Type elementOutOfProvider = t.GetElementType();
            Type elementType = destType.GetElementType();

            // Jagged (nested) arrays are not converted and are rejected with InvalidCastException.
            if (varr == null || elementType.IsArray)
            {
                StringBuilder message = new StringBuilder();
                // The format string has no placeholders, so the type names are not included in the
                // message.
                message.AppendFormat(
                    CultureInfo.InvariantCulture,
                    "RuntimeConvertFailure",
                    t.FullName,
                    destType.FullName);

                throw new InvalidCastException(message.ToString());
            }

            // We have to create an array that is the same as the out arg
            // First create an array element for the managed buffer of the previous values for each of the members
            // The source value appears to be nullable objects [just as IWbemClassObject happens to uses, but the out params are not nullable]
            if (elementType != elementOutOfProvider)
            {
                // Only the first dimension is used, so a one-dimensional array is assumed.
                object o = Activator.CreateInstance(destType, varr.GetLength(0));
                Array destArray = (Array)o;

                for (int i = 0; i < varr.GetLength(0); i++)
                {
                    object oElement = varr.GetValue(i);

                    PrepareManagedObjectForProvider(ref oElement, elementType);

                    destArray.SetValue(oElement, i);
                }

                oValue = o;
            }
        }

        // this method assumes the outgoing type is actually "array"
        // Outbound array element conversion [native array to managed array of proper type]
        // This method is to convert the array types 
        static void PrepareManagedArrayForWMI(ref object oValue)
        {
            Type t = oValue.GetType();
            Type elementType = t.GetElementType();
            Array varr = (Array)oValue;

            // create a typed array for IWbemClassObject
            Array ret = ObjectAccessHelper.Instance.CreateArrayForCOM(elementType, varr.GetLength(0));

            // If no COM array is created for the element type, the value is left unchanged.
            if (ret != null)
            {
                for (int i = 0; i < varr.GetLength(0); i++)
                {
                    object o = varr.GetValue(i);
                    ret.SetValue(o != null ? ObjectAccessHelper.Instance.ChangeCOMType(o) : null, i);
                }

                oValue = ret;
            }
        }

        #endregion

        /// <summary>
        /// Prepares an object coming back from the provider to go back to the client as a varaint.
        /// </summary>
        /// <param name="oValue"></param>
        /// <param name="destType">type of parameter in WS if the corresponding CDL is a ref param, this is the element type not the ref type</param>
        internal static void PrepareManagedObjectForProvider(ref object oValue,
            Type destType) // NOTE: destType != t if ref)
        {
            if (destType.IsByRef)
            {
                // For ref parameters the conversion targets the underlying element type.
                destType = destType.GetElementType();
            }

            // WMI empty values arrive as DBNull and are handed on as null.
            if (oValue == DBNull.Value)  // == instead of Equals below is deliberate, we don't want to get messed up with overloads and multiple inheritance pitfalls
            {
                // Interface says: In the case of nullable value types, must be set to NULL, not DBNull.
                // optimization to avoid many calls in client marshal layer prepare method.
                oValue = null;
                return;
            }

            if (destType.IsPrimitive)
            {
                Type t = oValue.GetType();

                // A primitive of the right type is passed through unchanged; only mismatches are
                // converted.
                if (destType != t)
                {
                    oValue = ObjectAccessHelper.Instance.ChangeType(oValue, destType);
                    return;
                }
            }
            else if (destType.IsArray)
            {
                PrepareArrayForProvider(ref oValue, destType);
                return;
            }
            else
            {
                // this assumes the app code isn't returning a different type from the declared param which could be the same thing in
                // a few cases, but finish as fast as possible here since are in the middle of COM.
                oValue = ObjectAccessHelper.Instance.ChangeType(oValue, destType);
            }
        }

        /// <summary>
        /// Method converts a value of type object in CLR world into a type in Native world. 
        /// </summary>
        /// <param name="oValue">Value</param>
        ///<exception cref="InvalidCastException">
        /// Thrown when this value cannot be marshaled
        /// </exception>
        internal static void PrepareManagedObjectForWMI(ref object oValue)
        {
            // Null is sent to WMI as DBNull so the property is stored as empty.
            if (oValue == null)
            {
                oValue = DBNull.Value;
                return;
            }

            Type t = oValue.GetType();  // This is the type of the value in the WS CLR world.

            if (t.IsPrimitive)
            {
                // We may consider passing this by reference in the future,
                // but for now i feel better about passing by value, since the intent is send a value
                oValue = ObjectAccessHelper.Instance.ChangeCOMType(oValue);
            }
            else if (t.IsArray)
            {
                PrepareManagedArrayForWMI(ref oValue);
                return;
            }
            else
            {
                oValue = ObjectAccessHelper.Instance.ChangeCOMType(oValue);
            }
        }

        /// <summary>
        /// Prepares the instance object back for the proxy, by putting into it's property bag.
        /// </summary>
        /// <param name="PropertyBag"></param>
        /// <param name="pOutInstance"></param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "It's correct.")]
        internal static void FillInstanceProperties(ParameterDictionary PropertyBag, IWbemClassObject pOutInstance)
        {
            foreach (DictionaryEntry de in PropertyBag)
            {
                object o = de.Value;

                // Convert from the property bags non string equivalent type, then to the actual WMI type, and marshals to native
                PrepareManagedObjectForWMI(ref o);

                // Every property in the bag is written; the first failed Put throws and leaves the
                // remaining properties unwritten.
                ComHelper.ThrowIfFailed(pOutInstance.Put((string)de.Key, 0, ref o, 0));
            }
        }
        #endregion
    }
}
