<%@ Page Language="C#" AutoEventWireup="true" Inherits="API_API" %>
