using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace sybelio.api.Rest.Utility {
    /// <summary>
    /// A wrapper class for Parameter collections. It ensures that every
    /// parameter within the collection is unique.
    /// </summary>
    public class ParameterCollection : IEnumerable<Parameter> {
        /// <summary>
        /// Stores the parameters where the parameter key is the key of the Dictionary.
        /// </summary>
        readonly Dictionary<string, Parameter> mNameParameterMap = new Dictionary<string, Parameter>();

        public int Count {
            get {
                return mNameParameterMap.Count;
            }
        }

        /// <summary>
        /// Both get and set throw KeyNotFoundException for an unknown key, and set never adds. Set
        /// changes Value on the stored Parameter instance, which a caller may still hold.
        /// </summary>
        public string this[ string key ] {
            get {
                return mNameParameterMap[ key ].Value;
            }
            set {
                mNameParameterMap[ key ].Value = value;
            }
        }

        public ParameterCollection()
            : base() {
        }

        public ParameterCollection( IEnumerable<Parameter> parameters )
            : base() {

            Add( parameters );
        }

        /// <summary>
        /// With no arguments this yields an empty collection.
        /// </summary>
        public ParameterCollection( params Parameter[] parameters )
            :
            this( (IEnumerable<Parameter>)parameters ) {

        }

        /// <summary>
        /// Adds a parameter to this collection.
        /// </summary>
        /// <param name="param">Stores the parameter which should be added.</param>
        public void Add( Parameter param ) {
            // Keys compare ordinally and case-sensitively, so "id" and "ID" count as different
            // parameters. A duplicate key throws a plain Exception, not an ArgumentException.
            if( param == null ) {
                throw new ArgumentNullException( "item", "ParameterCollection::add(Parameter item) -> item is null!" );
            }
            else if( mNameParameterMap.Keys.Contains( param.Key ) ) {
                throw new Exception( string.Format( "Parameter {0} is already contained by this collection!", param.Key ) );
            }

            // The caller's instance is stored as is; changing its Key later does not move its
            // entry in the map.
            mNameParameterMap.Add( param.Key, param );
        }

        /// <summary>
        /// Adds an key value pair.
        /// </summary>
        /// <param name="key">Stores the key.</param>
        /// <param name="value">Stores the value.</param>
        public void Add( string key, string value ) {
            if( key == null ) {
                throw new ArgumentNullException( "key", "ParameterCollection::add method : key parameter is null!" );
            }
            if( value == null ) {
                throw new ArgumentNullException( "value", "ParameterCollection::add method : value parameter is null!" );
            }

            // value is stored unencoded; use Parameter.CreateAndEncodeValue when it needs
            // escaping.
            Add( new Parameter( key, value ) );
        }

        /// <summary>
        /// Adds a range of key value pairs.
        /// </summary>
        /// <param name="parameters">Strores the params.</param>
        public void Add( IEnumerable<Parameter> parameters ) {
            if( parameters == null ) {
                throw new ArgumentNullException( "parameters", "ParameterCollection::add method : parameters is null!" );
            }

            // Stops at the first null or duplicate; parameters added before it remain.
            foreach( Parameter p in parameters ) {
                Add( p );
            }
        }

        /// <summary>
        /// Removes a Parameter by the instance itself.
        /// </summary>
        public bool Remove( Parameter param ) {
            // Matches by default equality, i.e. the same instance, so a different Parameter with
            // an equal key and value returns false. A null param also returns false.
            if( mNameParameterMap.Values.Contains( param ) ) {
                mNameParameterMap.Remove( param.Key );
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes a Parameter by its key.
        /// </summary>
        public bool Remove( string key ) {
            return mNameParameterMap.Remove( key );
        }

        /// <summary>
        /// Same rules as the indexer setter: an unknown key throws and nothing is added.
        /// </summary>
        public void SetValue( string key, string value ) {
            mNameParameterMap[ key ].Value = value;
        }

        public string GetValue( string key ) {
            return mNameParameterMap[ key ].Value;
        }

        public void Clear() {
            mNameParameterMap.Clear();
        }

        public bool Contains( string key ) {
            return mNameParameterMap.ContainsKey( key );
        }

        public string[] GetKeys() {
            return mNameParameterMap.Keys.ToArray();
        }

        public Parameter[] ToArray() {
            return mNameParameterMap.Values.ToArray();
        }

        /// <summary>
        /// Enumeration order is the dictionary's and is not guaranteed to be insertion order.
        /// </summary>
        public IEnumerator<Parameter> GetEnumerator() {
            return this.mNameParameterMap.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return this.mNameParameterMap.Values.GetEnumerator();
        }
    }
}
