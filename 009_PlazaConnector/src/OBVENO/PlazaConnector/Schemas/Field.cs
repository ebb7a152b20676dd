/*
 * Field pairs a column name with a type string. In its constructor it maps the type string to a
 * FieldType by testing prefixes from ResourceStrings in a fixed order: Byte, Short, Int, Long,
 * DateTime, Decimal, String. The first match wins, and no match throws ArgumentException with a
 * message built from the type string and name. All three values are set only by the constructor,
 * so a Field does not change after creation.
 */
using System;
using System.Text;

namespace OBVENO.PlazaConnector.Schemas
{
	public class Field
	{
		private string _name;

		private string _plazaType;

		private FieldType _fieldType;

		public string Name => _name;

		public string PlazaType => _plazaType;

		public FieldType FieldType => _fieldType;

		public Field(string name, string plazaType)
		{
			SetName(name);
			SetPlazaType(plazaType);
			// A null plazaType throws NullReferenceException at this first StartsWith call; a null
			// name is accepted.
			if (plazaType.StartsWith(ResourceStrings.GetString(-1381754177)))
			{
				SetFieldType(OBVENO.PlazaConnector.Schemas.FieldType.Byte);
			}
			else if (plazaType.StartsWith(ResourceStrings.GetString(-1381752882)))
			{
				SetFieldType(OBVENO.PlazaConnector.Schemas.FieldType.Short);
			}
			else if (plazaType.StartsWith(ResourceStrings.GetString(-1381754061)))
			{
				SetFieldType(OBVENO.PlazaConnector.Schemas.FieldType.Int);
			}
			else if (plazaType.StartsWith(ResourceStrings.GetString(-1381754076)))
			{
				SetFieldType(OBVENO.PlazaConnector.Schemas.FieldType.Long);
			}
			else if (plazaType.StartsWith(ResourceStrings.GetString(-1381754013)))
			{
				SetFieldType(OBVENO.PlazaConnector.Schemas.FieldType.DateTime);
			}
			else if (plazaType.StartsWith(ResourceStrings.GetString(-1381752843)))
			{
				SetFieldType(OBVENO.PlazaConnector.Schemas.FieldType.Decimal);
			}
			else
			{
				if (!plazaType.StartsWith(ResourceStrings.GetString(-1381752835)))
				{
					throw new ArgumentException(string.Format(ResourceStrings.GetString(-1381752859), plazaType, name));
				}
				SetFieldType(OBVENO.PlazaConnector.Schemas.FieldType.String);
			}
		}

		private void SetName(string value)
		{
			_name = value;
		}

		private void SetPlazaType(string value)
		{
			_plazaType = value;
		}

		private void SetFieldType(FieldType value)
		{
			_fieldType = value;
		}

		public override string ToString() => Name;
	}
}
