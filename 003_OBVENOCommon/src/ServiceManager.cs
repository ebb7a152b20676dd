using System;
using System.Collections.Generic;

namespace OBVENO.Common
{
	/// <summary>
	/// Менеджер контроля сервисов
	/// </summary>		
	public class ServiceManager
	{
		#region Static and constant fields

		/// <summary>
		/// One instance per exact type T; the dictionary is not synchronized, so registration and
		/// lookup are meant for a single thread.
		/// </summary>
		private static readonly Dictionary<Type, Object> _services = new Dictionary<Type, Object>();

		#endregion

		#region Public methods

		/// <summary>
		/// Регистрация сервиса
		/// </summary>
		/// <typeparam name="T">Тип сервиса</typeparam>
		/// <param name="item">Экземпляр сервиса</param>
		public static void Register<T>(T item)
		{
			// The key is the compile-time type argument, not item's runtime type:
			// Register<IFoo>(x) is found only by Get<IFoo>(). A null item is accepted and later
			// returned as null.
			var type = typeof(T);
			if (_services.ContainsKey(type))
				throw new InvalidOperationException(String.Format(strings.Service__0__is_already_registered_, type));
			_services.Add(type, item);
		}

		/// <summary>
		/// Удаление регистрации сервиса
		/// </summary>
		/// <typeparam name="T">Тип сервиса</typeparam>
		public static void UnRegister<T>()
		{
			var type = typeof(T);
			if (!_services.ContainsKey(type))
				throw new InvalidOperationException(String.Format(strings.Service__0__is_not_registered_, type));
			_services.Remove(type);
		}

		/// <summary>
		/// Возвращает зарегистрированный сервис по указанному типу
		/// </summary>
		/// <typeparam name="T">Тип сервиса</typeparam>
		/// <returns>Сервис</returns>
		public static T Get<T>()
		{
			var type = typeof(T);
			if (!_services.ContainsKey(type))
				throw new InvalidOperationException(String.Format(strings.Service__0__is_not_registered_, type));
			// Cast cannot fail because Register<T> stored the value under typeof(T).
			return (T)_services[type];
		}

		#endregion
	}
}
