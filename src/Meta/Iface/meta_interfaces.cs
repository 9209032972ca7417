using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections.Specialized;

namespace Meta.Iface {
  [System.Runtime.InteropServices.ComVisible(false)]
  public interface IMetaObjectInstance {

    /// <summary>
    /// Convenience method to remove this instance from the owner it belongs to.
    /// Practically, this means:
    /// - if the owner is single-valued, the value of the attribute is set to null
    /// - if the owner is multi-valued, this instance is removed from the collection
    /// - if the owner has no such role at all, nothing is done
    /// Then, this instance is permanently invalidated and must be considered deleted from the hierarchy.
    /// </summary>
    void DeleteAndRemoveFromOwner();

    /// <summary>
    /// The owner of this instance
    /// </summary>
    IMetaObjectInstance Owner {
      get;
    }

    /// <summary>
    /// The root of the dalviren file tree.
    /// </summary>
    IMetaObjectRoot Root {
      get;
    }

    /// <summary>
    /// The role in the owner that is associated with this object.
    /// </summary>
    string OwnerRole {
      get;
    }

    /// <summary>
    /// The role info in the owner that is associated with this object.
    /// </summary>
    IMetaRI OwnerRoleInfo {
      get;
    }

    /// <summary>
    /// The generated interface type this instance implements.
    /// Multiple generated instances belonging to the same entity implement this type.
    /// </summary>
    Type InterfaceType {
      get;
    }

    /// <summary>
    /// Returns all roles that are possible in this instance.
    /// </summary>
    ICollection<IMetaRI> MetaAllRoles {
      get;
    }
  }

  /// <summary>
  /// Provides all roles that are possible in an instance.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public interface IMetaInfoAllRoles {
    ICollection<IMetaRI> MetaAllRoles {
      get;
    }
  }

  /// <summary>
  /// The roles of a generated class, its base classes' roles included.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public interface IMetaClassInfo : IMetaInfoAllRoles {
  }

  /// <summary>
  /// The class info of the generated interface InterfaceType.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public interface IMetaClassInfo<InterfaceType> : IMetaClassInfo {
  }

  /// <summary>
  /// The info of the generated enumeration EnumType.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public interface IMetaEnumInfo<EnumType> {
  }

  /// <summary>
  /// An enumeration of meta model values; covariant, so an enumerable of a derived type serves as one of its base type.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public interface IMetaEnumerable<out T> : IEnumerable<T> {
  }

  /// <summary>
  /// Simple interface for IEnumerable's that provide an additional count property.
  /// Most collections implement this interface.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public interface IMetaCollectionInstance : System.Collections.IEnumerable {
    int Count {
      get;
    }
  }

  /// <summary>
  /// Interface for collections that provide an additional count property.
  /// Most collections implement this interface.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public interface IMetaCollectionInstance<out T> : IMetaEnumerable<T>, IMetaCollectionInstance {
    T this[int index] {
      get;
    }

    int IndexOf<U>(U item);
  }

  /// <summary>
  /// The root of the metamodel instance tree (for example root of the dalviren LHS or the DRS file etc.)
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public interface IMetaObjectRoot : IMetaObjectInstance {
    /// <summary>
    /// Returns all objects this tree instance contains.
    /// </summary>
    IMetaEnumerable<IMetaObjectInstance> AllObjects {
      get;
    }

    /// <summary>
    /// Creates a new event registrator.
    /// The event registrator can be used to register for the change events of instances and collections within this hierarchy.
    /// </summary>
    /// <returns>The event registrator that can be used to register for events.</returns>
    IEventRegistrator NewEventRegistrator();
  }

  /// <summary>
  /// Common methods of all role info (RI) objects.
  /// All of the concrete implementations are readonly value objects.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public interface IMetaRI {
    /// <summary>
    /// The name of this role info.
    /// </summary>
    String Name {get;}

    /// <summary>
    /// The type of the instances that this role info can contain, according to the meta model.
    /// </summary>
    Type InterfaceType {
      get;
    }

    /// <summary>
    /// The <see cref="RoleInfo.MultipleInterfaceTypes"/> value of the role info.
    /// If true, this role info can take different types of instances, other wise exactly
    /// types assignable to <see cref="IMetaRI.InterfaceType"/> can be handled.
    /// </summary>
    bool MultipleInterfaceTypes {
      get;
    }

    /// <summary>
    /// The role type of the master role to which this role info belongs according to the meta model.
    /// </summary>
    RoleTypeEnum RoleType {
      get;
    }
    /// <summary>
    /// Minimum number of times the role can be set (if this role handles collections).
    /// </summary>
    Int32 MinOccurs {
      get;
    }
    /// <summary>
    /// Maximum number of times the role can be set (if this role handles collections).
    /// </summary>
    Int32 MaxOccurs {
      get;
    }
    /// <summary>
    /// The type of the owner (most derived class, within the inheritance hierarchy of this interface) on which this object operates on.
    /// </summary>
    Type OwnerType {
      get;
    }
    /// <summary>
    /// Concrete implementations passes themselves to the visitor, after having casted themselves to the appropriate generic type.
    /// </summary>
    /// <param name="visitor">The visitor to call back</param>
    void Accept(IMetaRIVisitor visitor);

    /// <summary>
    /// Additional role info (see asrcodegen)
    /// </summary>
    T GetAdditionalInfo<T>();
  }

  /// <summary>
  /// A role info of an owner of type BaseType whose values are of type T.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public interface IMetaRI<BaseType, T> : IMetaRI where BaseType : IMetaObjectInstance {
  }

  /// <summary>
  /// This RI implementation is useful if multiple types of objects can be stored in the role, and no exact typing can be statically performed.
  /// This RI provides some runtime type checking functions.
  /// Its the "programmer's" task to ensure that the RI's type is valid within the context.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public interface IMetaRIRoleTypes {
    /// <summary>
    /// Returns the possible RI's types callable by <see cref="IMetaRIRoleTypes{BaseType,T}.NewAs"/>.
    /// </summary>
    Func<Type[]> RoleTypes {
      get;
    }
  }

  /// <summary>
  /// This RI implementation is useful if multiple types of objects can be stored in the role, and no exact typing can be statically performed.
  /// This RI provides some runtime type checking functions.
  /// Its the "programmer's" task to ensure that the RI's type is valid within the context.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public interface IMetaRIRoleTypes<BaseType,T> : IMetaRIRoleTypes where BaseType : IMetaObjectInstance {
    /// <summary>
    /// Returns the a new instance of the given type that must match one type as returned by <see cref="IMetaRIRoleTypes.RoleTypes"/>.
    /// If the type is unknown, an exception is thrown.
    /// </summary>
    Func<BaseType, Type, T> NewAs {
      get;
    }
  }

  /// <summary>
  /// Represents a parent relationships.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public interface IMetaRIHasValue<BaseType, ValueType> where BaseType : IMetaObjectInstance {
    /// <summary>
    /// Can be used to get the current value of this RI in the instance for which to get the value.
    /// </summary>
    Func<BaseType, ValueType> GetValue {
      get;
    }
  }

  /// <summary>
  /// Represents a parent relationships that has a corresponding "Set" method.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public interface IMetaRIHasSetValue<BaseType, ValueType>  where BaseType : IMetaObjectInstance {
    /// <summary>
    /// Can be used to set the current value of this RI in the instance on which to set the value.
    /// </summary>
    Action<BaseType, ValueType> SetValue {
      get;
    }
  }

  /// <summary>
  /// The Raw members act on RawType, which must derive from BaseType.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  internal interface IMetaRIHasValueRaw<BaseType,RawType,ValueType> : IMetaRIHasValue<BaseType,ValueType> where BaseType : IMetaObjectInstance where RawType : BaseType {
    /// <summary>
    /// Can be used to raw get the current value of this RI in the instance for which to get the value.
    /// </summary>
    Func<RawType, ValueType> GetValueRaw {
      get;
    }

    /// <summary>
    /// Can be used to raw set the current value of this RI in the instance on which to set the value.
    /// </summary>
    Action<RawType, ValueType> SetValueRaw {
      get;
    }
  }

  /// <summary>
  /// Represents one-value relationships that are optional.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public interface IMetaRIOptionalObject<BaseType> where BaseType : IMetaObjectInstance {
    /// <summary>
    /// Can be used to determine if the role is considered set for a given object.
    /// </summary>
    Func<BaseType, bool> IsSpecified {
      get;
    }

    /// <summary>
    /// Can be used to set the role is considered set for a given object to the desired value (typically false).
    /// </summary>
    Action<BaseType, bool> SetSpecified {
      get;
    }
  }

  [System.Runtime.InteropServices.ComVisible(false)]
  internal interface IMetaRIOptionalObjectRaw<BaseType,RawType> : IMetaRIOptionalObject<BaseType> where BaseType : IMetaObjectInstance where RawType : BaseType {
    /// <summary>
    /// Can be used to raw determine if the role is considered set for a given object.
    /// </summary>
    Func<RawType, bool> IsSpecifiedRaw {
      get;
    }

    /// <summary>
    /// Can be used to set the role raw is considered set for a given object to the desired value (typically false).
    /// </summary>
    Action<RawType, bool> SetSpecifiedRaw {
      get;
    }
  }

  /// <summary>
  /// Represents a multivalue relationship: its value is the collection of the owner.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public interface IMetaRICollection<BaseType, T> : IMetaRIHasValue<BaseType, IMetaCollectionInstance<T>> where BaseType : IMetaObjectInstance {
  }

  /// <summary>
  /// Represents a multivalue "simple" relationship.
  /// "Simple" means that the actual collection contains objects of the role info's type,
  /// no need for further casts.
  /// 
  /// Please note that <see cref="ICollection{T}"/> does not provide contravariance,
  /// so no strongly typed collection can be returned here.
  /// 
  /// Corresponds to:
  /// - a multiple role with an interface type, or
  /// - a multiple role with multipleInterface = false,
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public interface IMetaRISimpleCollection<BaseType,T> : IMetaRICollection<BaseType,T> where BaseType : IMetaObjectInstance {
    /// <summary>
    /// Add an item to an existing collection in the instance given as argument.
    /// </summary>
    Action<BaseType, T> Add {
      get;
    }

    /// <summary>
    /// Creates a new element, adds it to the collection belonging to the given owner and returns it.
    /// </summary>
    Func<BaseType, T> AddNew {
      get;
    }
  }

  /// <summary>
  /// Represents a multi valued "meta" relationship.
  /// "Meta" denotes an interface that provides additional functionality over a simple relationship.
  /// 
  /// Please note that <see cref="ICollection{T}"/> does not provide contravariance,
  /// so no strongly typed collection can be returned here.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public interface IMetaRIMetaCollection<BaseType, T> : IMetaRICollection<BaseType, T> where BaseType : IMetaObjectInstance where T : IMetaObjectInstance {
    /// <summary>
    /// Creates a new element, adds it to the collection belonging to the given owner and returns it.
    /// </summary>
    Func<BaseType, T> AddNew {
      get;
    }

    /// <summary>
    /// Removes an item from the collection belonging to the given owner.
    /// </summary>
    Action<BaseType, T> Remove {
      get;
    }
  }

  /// <summary>
  /// Represents a primitive collection
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public interface IMetaRIPrimitiveCollection<BaseType,T> : IMetaRICollection<BaseType,T> where BaseType : IMetaObjectInstance {
    /// <summary>
    /// Add an item to an existing collection in the instance given as argument.
    /// </summary>
    Action<BaseType, T> Add {
      get;
    }

    /// <summary>
    /// Removes an item from the collection belonging to the given owner.
    /// </summary>
    Action<BaseType, Int32> RemoveByIndex {
      get;
    }
  }

  [System.Runtime.InteropServices.ComVisible(false)]
  internal interface IMetaRIPrimitiveCollectionRaw<BaseType,RawType,T> : IMetaRIPrimitiveCollection<BaseType,T> where BaseType : IMetaObjectInstance where RawType : BaseType {
    /// <summary>
    /// Add an item to an existing collection in the instance given as argument.
    /// </summary>
    Action<RawType, T> AddRaw {
      get;
    }

    /// <summary>
    /// Removes an item from the collection belonging to the given owner.
    /// </summary>
    Action<RawType, Int32> RemoveByIndexRaw {
      get;
    }
  }

  [System.Runtime.InteropServices.ComVisible(false)]
  internal interface IMetaRICollectionRaw<BaseType,RawType,T> : IMetaRI<BaseType,T>, IMetaRICollection<BaseType,T> where BaseType : IMetaObjectInstance where RawType : BaseType {
    /// <summary>
    /// Add an item to an existing collection in the instance given as argument.
    /// </summary>
    Action<RawType, T> AddRaw {
      get;
    }

    /// <summary>
    /// Removes an item from the collection belonging to the given owner.
    /// </summary>
    Action<RawType, T> RemoveRaw {
      get;
    }
  }

  /// <summary>
  /// A single simple value: it can be read and set, also raw.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  internal interface IMetaRISimpleObjectRaw<BaseType,RawType,ValueType> : IMetaRIHasValueRaw<BaseType,RawType,ValueType>, IMetaRIHasSetValue<BaseType,ValueType> where BaseType : IMetaObjectInstance where RawType : BaseType {
  }

  /// <summary>
  /// A single meta object: it can be read, and set only raw.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  internal interface IMetaRIMetaObjectRaw<BaseType,RawType,ValueType> : IMetaRIHasValueRaw<BaseType,RawType,ValueType> where BaseType : IMetaObjectInstance where RawType : BaseType {
  }

  [System.Runtime.InteropServices.ComVisible(false)]
  internal interface IMetaRISimpleCollectionRaw<BaseType,RawType,T> : IMetaRICollectionRaw<BaseType,RawType,T>, IMetaRISimpleCollection<BaseType,T> where BaseType : IMetaObjectInstance where RawType : BaseType {
  }

  [System.Runtime.InteropServices.ComVisible(false)]
  internal interface IMetaRIMetaCollectionRaw<BaseType,RawType,T> : IMetaRICollectionRaw<BaseType,RawType,T>, IMetaRIMetaCollection<BaseType,T> where BaseType : IMetaObjectInstance where RawType : BaseType where T : IMetaObjectInstance {
  }

  /// <summary>
  /// Visitor that is used to travers the meta model hierarchy with typed role infos.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public interface IMetaRIVisitor {
    /// <summary>
    /// Called for each typed role info.
    /// The information in <code>metaRoleInfo</code> can be used to deduce what to do next.
    /// </summary>
    /// <param name="metaRoleInfo">The descriptor for the current visited hierarchy element</param>
    void Visit<BaseType, T>(IMetaRI<BaseType, T> metaRoleInfo) where BaseType : IMetaObjectInstance;
  }

  /// <summary>
  /// Collects registrations for the change events of instances and collections.
  /// </summary>
  public interface IEventRegistrator {
    /// <summary>
    /// Selects an instance in order to register for its property changed events.
    /// </summary>
    /// <param name="instance">Concrete instance to register for</param>
    IEventRegistratorFinal<INotifyPropertyChanged> For(IMetaObjectInstance instance);

    /// <summary>
    /// Selects a collection instance in order to register for its collection changed events.
    /// </summary>
    /// <param name="instance">Concrete collection instance to register for</param>
    IEventRegistratorFinal<INotifyCollectionChanged> For(IMetaCollectionInstance instance);
  }

  public interface IEventRegistratorFinal<T> {
    /// <summary>
    /// Registers the action to call when an event has occured.
    /// </summary>
    /// <param name="action">Action to call when event has occured</param>
    void Do(Action<T> action);
  }
}
