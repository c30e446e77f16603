/*
 * Declares the service's data holders and its startup path. SFTPUploadLogRecord describes one
 * queued file, and the two thread-data classes bundle SFTP parameters, local and remote paths, log
 * paths and flags for upload and download work. ServiceBootstrap.Main runs
 * StartupHelper.Initialize, builds a service array whose size and slot index come from
 * EmbeddedBlob, places the created service in that slot and passes the array to
 * SingletonHolder149.Invoke. DelegateBinder fills a holder type's static non-public delegate
 * fields from metadata tokens, wrapping instance methods in emitted stubs; its static constructor
 * sets the module handle that every token lookup depends on.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Linq;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Configuration.Install;
using System.Reflection;
using System.Reflection.Emit;
using System.Diagnostics.Contracts;
using System.Diagnostics.CodeAnalysis;
using System.Dynamic;
using System.Security.Cryptography;
using System.IO;
using log4net;
using PelvoNo;
using Holders;

namespace MomentumService
{
    public partial class MomentumService : ServiceBase
    {
        private enum BackupOperation
        {
            Stopped,
            Running,
            Paused,
            DoBackup,
            DoRestore,
            Unknown
        }
    }

    public class SFTPUploadLogRecord
    {
            public bool HL7FileWasPresent;
            public bool Uploaded;
            /// <summary>
            /// The new int() initializers yield zero, so all three IDs start at 0 until assigned.
            /// </summary>
            public int IntLogID = new int();
            public int IntPatID = new int();
            public int IntStuID = new int();
            public string HL7File = string.Empty;
            /// <summary>
            /// Starts at DateTime.MinValue until a real insert date is assigned.
            /// </summary>
            public DateTime InsertDate = DateTime.MinValue;
    }

        public class SFTPUpload_ThreadData
        {
            /// <summary>
            /// Has no initializer and stays null, so the queue must be assigned before anything
            /// reads it.
            /// </summary>
            public List<SFTPUploadLogRecord> UploadQueue;
            public SFTP_Params Params = new SFTP_Params(string.Empty, string.Empty, string.Empty);
            public string DestPath = string.Empty;
            public string IntermediaryPath = string.Empty;
            public string strSuccessLog = string.Empty;
            public string strErrorLog = string.Empty;
            public bool bHL7;
            public bool bOverwrite;
            public bool bDeleteFiles;
            /// <summary>
            /// Failure counter starts at zero.
            /// </summary>
            public int iFailCount;
        }

        public class SFTPDownload_ThreadData
        {
            public SFTP_Params Params;
            public string ServerSourcePath;
            public string ExtensionToGet;
            public string LocalDestPath;
            public string LocalIntermediaryPath;
            public bool bDeleteFiles;
            public string strSuccessLog;
            public string strErrorLog;

            public SFTPDownload_ThreadData()
            {
                Params = new SFTP_Params(string.Empty, string.Empty, string.Empty);
                ServerSourcePath = string.Empty;
                // Only the extension filter has a non-empty default, so a caller that sets just
                // the paths and Params still fetches dcm files; file deletion is off by default.
                ExtensionToGet = "dcm";
                LocalDestPath = string.Empty;
                LocalIntermediaryPath = string.Empty;
                bDeleteFiles = false;
                strSuccessLog = string.Empty;
                strErrorLog = string.Empty;
            }
        }
    }
    namespace Holders
    {
        internal static class ServiceBootstrap
        {
            private static void Main()
            {
                StartupHelper.Initialize();
                // The array length is read from EmbeddedBlob at offset 10200, so every slot starts
                // null.
                ServiceBase[] services = ServiceBaseArrayFactory.Create(EmbeddedBlob.ReadInt32(10200));
                // Only the slot at the index read from offset 10204 is filled here.
                services[EmbeddedBlob.ReadInt32(10204)] = ServiceCreator.Create();
                SingletonHolder149.Invoke(services);
            }
        }
    }

    namespace Holders
    {
        internal class DelegateBinder
        {
            /// <summary>
            /// Assigned only when the static constructor's type lookup returns non-null; otherwise
            /// it keeps its default value.
            /// </summary>
            private static readonly ModuleHandle module;

            static DelegateBinder()
            {
                if (Type.GetTypeFromHandle(MulticastDelegateTypeHandle.GetTypeHandle()) != null)
                {
                    DelegateBinder.module = Assembly.GetExecutingAssembly().GetModules()[0].ModuleHandle;
                }
            }

            public DelegateBinder()
            {
            }

            public static void BindFieldDelegates(int typeToken, int methodToken, int declaringTypeToken)
            {
                try
                {
                    Type holderType = Type.GetTypeFromHandle(DelegateBinder.module.ResolveTypeHandle(typeToken));
                    MethodBase methodBase;
                    // When the declaring-type token equals 16777215, the method is resolved
                    // without a type context; otherwise the declaring type handle is passed, which
                    // lets a method on a generic type resolve against that type.
                    if (declaringTypeToken == 16777215)
                    {
                        methodBase = MethodBase.GetMethodFromHandle(DelegateBinder.module.ResolveMethodHandle(methodToken));
                    }
                    else
                    {
                        methodBase = MethodBase.GetMethodFromHandle(DelegateBinder.module.ResolveMethodHandle(methodToken), DelegateBinder.module.ResolveTypeHandle(declaringTypeToken));
                    }
                    MethodInfo method = MethodInfoCast.Cast(methodBase);
                    // Every static non-public field of the holder type is a target, so each one
                    // receives a delegate to the same method.
                    FieldInfo[] fields = holderType.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.GetField);
                    for (int fieldIndex = 0; fieldIndex < FieldInfoArrayLength.Length(fields); fieldIndex++)
                    {
                        FieldInfo field = fields[fieldIndex];
                        // A field whose delegate type does not fit the method is skipped silently,
                        // and the loop moves on to the next field.
                        try
                        {
                            Delegate target;
                            if (method.IsStatic)
                            {
                                target = Delegate.CreateDelegate(field.FieldType, method);
                            }
                            else
                            {
                                ParameterInfo[] parameters = method.GetParameters();
                                int argCount = (int)ParameterInfoArrayLength.Length(parameters) + 1;
                                Type[] argTypes = TypeArrayFactory.Create(argCount);
                                // A value-type receiver is passed by reference, so the call acts
                                // on the caller's instance instead of a copy; any other receiver
                                // is typed as object.
                                if (method.DeclaringType.IsValueType)
                                {
                                    argTypes[0] = method.DeclaringType.MakeByRefType();
                                }
                                else
                                {
                                    argTypes[0] = Type.GetTypeFromHandle(ObjectTypeHandle.GetTypeHandle());
                                }
                                for (int argIndex = 1; argIndex < argCount; argIndex++)
                                {
                                    argTypes[argIndex] = parameters[argIndex - 1].ParameterType;
                                }

                                // Owning the stub by holderType with skip-visibility set lets it
                                // call non-public methods.
                                var dynamicMethod = new DynamicMethod(string.Empty, method.ReturnType, argTypes, holderType, true);
                                var il = dynamicMethod.GetILGenerator();
                                // Argument 0 is always the receiver; for a method with two
                                // parameters, argCount is 3, so Ldarg_0, Ldarg_1 and Ldarg_2 are
                                // emitted in order.
                                il.Emit(OpCodes.Ldarg_0);
                                if (argCount > 1)
                                {
                                    il.Emit(OpCodes.Ldarg_1);
                                }
                                if (argCount > 2)
                                {
                                    il.Emit(OpCodes.Ldarg_2);
                                }
                                if (argCount > 3)
                                {
                                    il.Emit(OpCodes.Ldarg_3);
                                }
                                if (argCount > 4)
                                {
                                    for (int extraIndex = 4; extraIndex < argCount; extraIndex++)
                                    {
                                        il.Emit(OpCodes.Ldarg_S, extraIndex);
                                    }
                                }
                                // The field's accessibility picks the call form: a
                                // family-or-assembly field gets a virtual dispatch, and any other
                                // field gets a direct call.
                                il.Emit((field.IsFamilyOrAssembly ? OpCodes.Callvirt : OpCodes.Call), method);
                                il.Emit(OpCodes.Ret);
                                target = dynamicMethod.CreateDelegate(field.FieldType);
                            }
                            // A null target is passed because the fields are static.
                            field.SetValue(null, target);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                catch (Exception)
                {
                    // Failures while resolving the type or method reach the caller, unlike
                    // per-field failures, which are dropped.
                    throw;
                }
            }
        }
    }
