using System;

namespace VkSdk.Requests
{
	/// <summary>
	/// Класс объджен
	/// </summary>
	public static class VkRequestType
	{
		/// <summary>
		/// Метод вызова окна советсовать
		/// </summary>
		public const String INVITE = "invite";
		/// <summary>
		/// Метод вызова окна запрос
		/// </summary>
		public const String REQUEST = "request";
	}
}
