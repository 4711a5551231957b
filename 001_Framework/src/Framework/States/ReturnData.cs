/*
 * Carries data from a popped state to the state it resumes: either one value or string-keyed
 * values, plus the type of the state that returned.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Framework.States
{
    public class ReturnData
    {
        /// <summary>
        /// Set by the state manager right before it calls OnResume.
        /// </summary>
        public Type ReturnFromStateType { get; internal set; }

        Dictionary<string, object> _data = new Dictionary<string, object>();

        readonly object _singleData;
        public object Data => _singleData;

        /// <summary>
        /// False when the single value passed in was null.
        /// </summary>
        public bool IsSingleData => _singleData != null;
        public ReturnData()
        {
        }
        /// <summary>
        /// One argument becomes the single value; otherwise the arguments pair up as key then
        /// value, so ("score", 10, "won", true) stores two entries. An odd count or a non-string
        /// key throws, and Dictionary.Add throws on a repeated key. No arguments leaves the data
        /// empty.
        /// </summary>
        public ReturnData(params object[] keyValue)
        {
            if (keyValue.Length == 1)
            {
                _singleData = keyValue[0];
            }
            else
            {
                if (keyValue.Length % 2 != 0)
                {
                    throw new Exception("Invalid arguments count. Add value for every key");
                }
                for (int i = 0; i < keyValue.Length; i += 2)
                {
                    String key;
                    if (keyValue[i] is string)
                    {
                        key = keyValue[i] as string;
                    }
                    else
                    {
                        throw new Exception("Invalid key type. Key must be a string");
                    }
                    _data.Add(key, keyValue[i + 1]);
                }
            }
        }

        public bool HasKey(string key)
        {
            return _data.ContainsKey(key);
        }

        /// <summary>
        /// Throws for a missing key instead of returning null.
        /// </summary>
        public object GetKey(string key)
        {
            if (HasKey(key))
            {
                return _data[key];
            }
            throw new Exception($"Key '{key}' doesn't exist");
        }
    }
}
